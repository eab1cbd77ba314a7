/*
 * Singleton MonoBehaviour component that adds no members to its base class.
 */
using UnityEngine;


using QuavoTo;
using QuavoTo.V1;


namespace QuavoTo
{
    public class EditorInteractManager_Socket : SingletonMonoBehaviour<EditorInteractManager_Socket>
    {

    }
}
