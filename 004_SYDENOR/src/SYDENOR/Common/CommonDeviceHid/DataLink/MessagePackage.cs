/*
 * Pairs a label with frame bytes; copying this struct copies the array reference, not its
 * contents.
 */
namespace SYDENOR.Common.CommonDeviceHid.DataLink
{
    public struct MessagePackage
    {
        public string Name;
        public byte[] Data;

        public MessagePackage(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }
    }

}
