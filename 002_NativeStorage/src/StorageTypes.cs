/*
 * Empty types that give parameters and fields elsewhere their type names.
 */
namespace Native.Storage
{
    public sealed class StorageItem
    {
    }

    internal enum OptionFlags
    {
    }

    internal enum ExtraFlags
    {
    }

    internal struct ItemIdentifier
    {
    }

    internal struct ContentDescriptor
    {
    }
}
