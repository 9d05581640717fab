using System.Linq;

namespace ObtaNo.IO
{
    /// <summary>
    /// Represents a singular {@link AddressedPacket} class.
    /// 
    /// An {@link AddressedPacket} will contain just a {@link Packet} and a {@link BMAddress}
    /// it was sent to/from.
    /// </summary>
    public class AddressedPacket
    {
        /// <summary>
        /// The raw packet that was sent/received.
        /// </summary>
        public Packet Packet;

        /// <summary>
        /// The address it was sent to/received from.
        /// </summary>
        public BMAddress Address;

        /// <summary>
        /// Constructs a new AddressedPacket object with a given {@link Packet}
        /// and a {@link BMAddress} that the packet was sent to/received from.
        /// </summary>
        /// <param name="packet">The packet that was sent/received</param>
        /// <param name="address">The address that was sent to/received from</param>
        public AddressedPacket(Packet packet, BMAddress address)
        {
            // Pairs a packet with its address. Both are stored as given, without any checks.
            this.Packet = packet;
            this.Address = address;
        }
    }
}
