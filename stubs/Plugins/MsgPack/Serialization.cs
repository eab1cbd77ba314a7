// Stands in for MsgPack-CLI's MsgPack.Serialization namespace, which one file imports and uses nothing from.
namespace MsgPack.Serialization
{
	public static class NamespaceMarker { }
}
