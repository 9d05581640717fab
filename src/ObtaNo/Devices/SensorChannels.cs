/*
 * Typed receiving channels for sensor streams: each subclass overrides ReadPacket, casts the
 * packet's decoded message to the one state type it carries, and raises its event with that state.
 * A packet whose message is of another type, or that arrives with no subscriber, is dropped
 * without error. Acceleration and touch events wrap the state in an EventArgs, while gyro and
 * orientation handlers get the state object directly.
 */
using System;
using ObtaNo.IO;

namespace ObtaNo.Devices
{
    /// <summary>
    /// The received and changed delegates of each pair share a signature, so one method fits
    /// either.
    /// </summary>
    public delegate void AccelerationReceivedEventHandler(object sender, AccelerationChangedEventArgs e);
    public delegate void AccelerometerChangedEventHandler(object sender, AccelerationChangedEventArgs e);
    public delegate void TouchReceivedEventHandler(object sender, TouchChangedEventArgs e);
    public delegate void TouchChangedEventHandler(object sender, TouchChangedEventArgs e);
    public delegate void GyroHandler(object sender, GyroState state);
    public delegate void OrientationHandler(object sender, OrientationState state);

    public class AccelerationChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The same state object the packet decoded, not a copy.
        /// </summary>
        public AccelerationState AccelerationState;

        public AccelerationChangedEventArgs(AccelerationState state)
        {
            AccelerationState = state;
        }
    }

    /// <summary>
    /// Unreliable channel of AccelerationStates.
    /// </summary>
    public class AccelerationChannel : NetChannel
    {
        public event AccelerationReceivedEventHandler AccelerationReceived;

        public AccelerationChannel(int channel) : base(channel) {}

        public override void ReadPacket(Packet packet)
        {
            // The as cast yields null for any other message type, and the check below drops it.
            AccelerationState state = packet.Message as AccelerationState;
            if (state != null && AccelerationReceived != null)
            {
                // Subscribers run synchronously inside ReadPacket, so a slow handler delays the
                // caller that delivered the packet.
                AccelerationReceived(this, new AccelerationChangedEventArgs(state));
            }
        }
    }

    /// <summary>
    /// Unreliable channel of TouchSets.
    /// </summary>
    public class TouchConnection : NetChannel
    {
        public event TouchReceivedEventHandler TouchReceived;

        public TouchConnection(int channel) : base(channel) {}

        public override void ReadPacket(Packet packet)
        {
            TouchSet touches = packet.Message as TouchSet;
            if (touches != null && TouchReceived != null)
            {
                // A new args object is made for each packet, though it holds the packet's own
                // TouchSet.
                TouchReceived(this, new TouchChangedEventArgs(touches));
            }
        }
    }

    /// <summary>
    /// Unreliable channel of GyroStates.
    /// </summary>
    public class GyroChannel : NetChannel
    {
        public event GyroHandler GyroReceived;

        public GyroChannel(int channel) : base(channel) {}

        public override void ReadPacket(Packet packet)
        {
            GyroState state = packet.Message as GyroState;
            if (state != null && GyroReceived != null)
            {
                // Every handler receives the same state object, so one that changes it changes
                // what later handlers in the list see.
                GyroReceived(this, state);
            }
        }
    }

    /// <summary>
    /// Unreliable channel of OrientationStates.
    /// </summary>
    public class OrientationChannel : NetChannel
    {
        public event OrientationHandler OrientationReceived;

        public OrientationChannel(int channel) : base(channel) {}

        public override void ReadPacket(Packet packet)
        {
            OrientationState state = packet.Message as OrientationState;
            if (state != null && OrientationReceived != null)
            {
                OrientationReceived(this, state);
            }
        }
    }
}
