namespace QuavoTo
{
    /// <summary>
    /// エピソードの種類（EpisodeMasterData.EpisodeTypeId; GameStyleMasterDefine.EPISODE_TYPE と同じ値）
    /// </summary>
    public enum EpisodeType
    {
        Prologue = 2,
    }
}
