using System;
using System.Collections.Generic;
using System.Linq;
using ObtaNo.IO;
using ObtaNo.Devices;
using System.Threading;

using UnityEngine;
using ObtaNo.Util.Logging;
using ObtaNo.Util;

namespace ObtaNo.Devices
{
    /// <summary>
    /// Device that splits incoming traffic into acceleration, touch, gyro and orientation channels
    /// and passes each one on as an event.
    /// </summary>
    public class TouchDevice : AbstractDevice
    {

        /// <summary>
        /// Channel numbers must match the numbers the phone sends on. Channel 3 is used elsewhere
        /// for registry messages.
        /// </summary>
        protected const int ACCELERATION_CHANNEL = 1;
        protected const int TOUCH_CHANNEL = 2;
        protected const int GYRO_CHANNEL = 6;
        protected const int ORIENTATION_CHANNEL = 7;

        protected Vector3 M_acceleration;
        protected Vector3 M_gyro;
        protected Quaternion M_orientation;
        protected TouchState[] M_touches;

        protected ITouchManager touchManager;
        public object touchLocker = new object();

        /// <summary>
        /// This constructor leaves touchManager null, so touchCount and touches throw until
        /// TouchManager is set.
        /// </summary>
        public TouchDevice() { }
        public TouchDevice(string deviceName, string deviceId) : base(deviceName, deviceId) 
        {
            this.TouchManager = new DefaultTouchManager();
        }

        #region events
        private AccelerometerChangedEventHandler AccelerationChangedEvent;
        /// <summary>
        /// Handlers are added with a compare-exchange retry loop. The delegate is swapped in only
        /// if no other thread changed it in the meantime, so concurrent subscribes are not lost.
        /// </summary>
        public event AccelerometerChangedEventHandler AccelerationChanged
        {
            add
            {
                AccelerometerChangedEventHandler handler = AccelerationChangedEvent;
                AccelerometerChangedEventHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<AccelerometerChangedEventHandler>(ref AccelerationChangedEvent, (AccelerometerChangedEventHandler)Delegate.Combine(check, value), check);
                } while ((object)handler != (object)check);
            }
            remove
            {
                AccelerometerChangedEventHandler handler = AccelerationChangedEvent;
                AccelerometerChangedEventHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<AccelerometerChangedEventHandler>(ref AccelerationChangedEvent, (AccelerometerChangedEventHandler)Delegate.Remove(check, value), check);
                } while ((object)handler != (object)check);

            }
        }

        private TouchChangedEventHandler TouchChangedEvent;
        public event TouchChangedEventHandler TouchChanged
        {
            add
            {
                TouchChangedEventHandler handler = TouchChangedEvent;
                TouchChangedEventHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<TouchChangedEventHandler>(ref TouchChangedEvent, (TouchChangedEventHandler)Delegate.Combine(check, value), check);
                } while ((object)handler != (object)check);
            }
            remove
            {
                TouchChangedEventHandler handler = TouchChangedEvent;
                TouchChangedEventHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<TouchChangedEventHandler>(ref TouchChangedEvent, (TouchChangedEventHandler)Delegate.Remove(check, value), check);
                } while ((object)handler != (object)check);

            }
        }

        private GyroHandler GyroChangedEvent;
        public event GyroHandler GyroChanged
        {
            add
            {
                GyroHandler handler = GyroChangedEvent;
                GyroHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<GyroHandler>(ref GyroChangedEvent, (GyroHandler)Delegate.Combine(check, value), check);
                } while ((object)handler != (object)check);
            }
            remove
            {
                GyroHandler handler = GyroChangedEvent;
                GyroHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<GyroHandler>(ref GyroChangedEvent, (GyroHandler)Delegate.Remove(check, value), check);
                } while ((object)handler != (object)check);

            }
        }

        private OrientationHandler OrientationChangedEvent;
        public event OrientationHandler OrientationChanged
        {
            add
            {
                OrientationHandler handler = OrientationChangedEvent;
                OrientationHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<OrientationHandler>(ref OrientationChangedEvent, (OrientationHandler)Delegate.Combine(check, value), check);
                } while ((object)handler != (object)check);
            }
            remove
            {
                OrientationHandler handler = OrientationChangedEvent;
                OrientationHandler check;
                do
                {
                    check = handler;
                    handler = System.Threading.Interlocked.CompareExchange<OrientationHandler>(ref OrientationChangedEvent, (OrientationHandler)Delegate.Remove(check, value), check);
                } while ((object)handler != (object)check);

            }
        }
        #endregion

        /// <summary>
        /// Sends a {@link BMInvoke} to execute a command.
        /// </summary>
        /// <param name="method">The remote method to execute.</param>
        public void SendMessage(string method)
        {
            this.SendMessage(method, null, null);
        }

        /// <summary>
        /// Sends a {@link BMInvoke} to execute a command.
        /// </summary>
        /// <param name="method">The remote method to execute.</param>
        /// <param name="paramsList">The parameters to send with the method.</param>
        public void SendMessage(string method, params object[] paramsList)
        {
            this.SendMessage(method, null, paramsList);
        }

        /// <summary>
        /// Sends a {@link BMInvoke} to execute a command.
        /// </summary>
        /// <param name="method">The remote method to execute.</param>
        /// <param name="responder">The optional {@link Responder} object to handle a return value from the call.</param>
        /// <param name="paramsList">The parameters to send with the method.</param>
        public void SendMessage(string method, Responder responder, params object[] paramsList)
        {
            // Messages are silently dropped unless the device is CONNECTED. The caller gets no
            // error and the responder is never called.
            if (this.connectionState == ConnectionState.CONNECTED)
                this.messageChannel.Call(this, method, responder, paramsList);
        }

        /// <summary>
        /// Send a control mode update message to the device.
        /// </summary>
        /// <param name="mode">The new {@link ControlMode}.</param>
        public void SetControlMode(ControlMode mode)
        {
            this.SetControlMode(mode, "");
        }

        /// <summary>
        /// Send a control mode update message to the device.
        /// </summary>
        /// <param name="mode">The new {@link ControlMode}.</param>
        /// <param name="currentInput">The current input description.</param>
        public void SetControlMode(ControlMode mode, string currentInput)
        {
            this.SendMessage("setControlMode", null, (int)mode, currentInput);
        }

        /// <summary>
        /// Creates channels through which this device will handle messages.
        /// </summary>
        /// <param name="remoteAddress">The address of this device.</param>
        public override void CreateChannels(BMAddress remoteAddress)
        {
            //Destination cannot be null
            if (remoteAddress != null)
            {
                //Create a RPC channel
                base.CreateChannels(remoteAddress);

                //Create the other channels
                this.CreateAccelerationChannel();
                // These run only after base.CreateChannels, which sets up the RPC channel. A null
                // address creates no channels at all.
                this.CreateTouchChannel();
                this.CreateGyroChannel();
                this.CreateOrientationChannel();
            }
        }

        /// <summary>
        /// Creates the {@link AccelerationChannel} through which incoming {@link AccelerationState} objects will be handled.
        /// </summary>
        protected void CreateAccelerationChannel()
        {
            AccelerationChannel channel = new AccelerationChannel(ACCELERATION_CHANNEL);
            channel.AccelerationReceived += new AccelerationReceivedEventHandler(this.AccelerationReceived);
            this.AddChannel(channel);
        }

        /// <summary>
        /// Creates the {@link TouchChannel} through which incoming {@link TouchData} collections will be handled.
        /// </summary>
        protected void CreateTouchChannel()
        {
            TouchConnection channel = new TouchConnection(TOUCH_CHANNEL);
            channel.TouchReceived += new TouchReceivedEventHandler(this.TouchReceived);
            this.AddChannel(channel);
        }

        /// <summary>
        /// Creates the {@link GyroChannel} through which incoming {@link GyroState} objects will be handled.
        /// </summary>
        protected void CreateGyroChannel()
        {
            GyroChannel channel = new GyroChannel(GYRO_CHANNEL);
            channel.GyroReceived += new GyroHandler(this.GyroReceived);
            this.AddChannel(channel);
        }

        /// <summary>
        /// Creates the {@link OrientationChannel} through which incoming {@link OrientationState} objects will be handled.
        /// </summary>
        protected void CreateOrientationChannel()
        {
            OrientationChannel channel = new OrientationChannel(ORIENTATION_CHANNEL);
            channel.OrientationReceived += new OrientationHandler(this.OrientationReceived);
            this.AddChannel(channel);
        }

        /// <summary>
        /// Invoked when new acceleration data is received on the acceleration channel.
        /// </summary>
        void AccelerationReceived(object sender, AccelerationChangedEventArgs e)
        {
            // The latest value is stored before handlers run, so a handler that reads acceleration
            // sees the new value.
            this.M_acceleration = e.AccelerationState.ToVector3();

            //Pass the new AccelerationState off to anyone who's listening to us
            if (this.AccelerationChangedEvent != null)
                AccelerationChangedEvent(this, e);
        }

        /// <summary>
        /// Invoked when new touch data is received on the touch channel.
        /// </summary>
        void TouchReceived(object sender, TouchChangedEventArgs e)
        {
            // The lock covers only the swap in the manager. Handlers run outside it, so they must
            // not assume the touches stay unchanged while they run.
            lock (touchLocker)
            {
                touchManager.SetTouches(e.TouchSet.Touches);
            }

            //Pass the new TouchChangedEventArgs off to anyone who's listening to us
            if (this.TouchChangedEvent != null)
                TouchChangedEvent(this, e);
        }

        void GyroReceived(object sender, GyroState state)
        {
            this.M_gyro = state.ToVector3();

            if (GyroChangedEvent != null)
            {
                GyroChangedEvent(this, state);
            }
        }

        void OrientationReceived(object sender, OrientationState state)
        {
            this.M_orientation = state.ToQuaternion();

            if (OrientationChangedEvent != null)
            {
                OrientationChangedEvent(this, state);
            }
        }

        public Vector3 acceleration
        {
            get
            {
                return this.M_acceleration;
            }
        }

        public Vector3 Gyro
        {
            get
            {
                return this.M_gyro;
            }
        }

        public Quaternion Orientation
        {
            get
            {
                return this.M_orientation;
            }
        }

        public int touchCount
        {
            get
            {
                lock (touchLocker)
                {
                    // A null touches array counts as zero touches.
                    return touchManager.touches != null ? touchManager.touches.Length : 0;
                }
            }
        }

        public TouchState[] touches
        {
            get
            {
                // Reads without touchLocker, so the array returned can be replaced at any time by
                // TouchReceived.
                return touchManager.touches;
            }
        }

        public ITouchManager TouchManager
        {
            get { return this.touchManager; }
            set { this.touchManager = value; }
        }


        public object Client
        {
            // Write-only. It sets the object that receives RPC calls on the message channel, which
            // must already exist.
            set { base.messageChannel.Client = value; }
        }
    }
}
