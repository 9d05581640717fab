/*
 * Sensor readings and touch data as they travel between phone and game, each a BMExternalisable
 * that writes its fields in a fixed order and reads them back in that order. Vector3State covers
 * the three-float readings, OrientationState adds w for a quaternion, and TouchSet wraps a counted
 * array of TouchState. Point, the touch phases and the ITouchManager contract sit here too; the
 * default manager just keeps the latest array.
 */
using ObtaNo.IO;
using UnityEngine;

namespace ObtaNo.Devices
{
    /// <summary>
    /// A reading of three floats, as the accelerometer and the gyroscope send it.
    /// </summary>
    public abstract class Vector3State : BMExternalisable
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// Lets subclasses offer a parameterless constructor that builds an empty reading for
        /// ReadExternal to fill.
        /// </summary>
        protected Vector3State() {}

        protected Vector3State(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3 ToVector3() { return new Vector3(x, y, z); }

        public void WriteExternal(BMStream output)
        {
            // The order x, y, z must match ReadExternal; changing it on one side swaps axes on the
            // other.
            output.WriteFloat(x);
            output.WriteFloat(y);
            output.WriteFloat(z);
        }

        public void ReadExternal(BMStream input)
        {
            x = input.ReadFloat();
            y = input.ReadFloat();
            z = input.ReadFloat();
        }
    }

    public class AccelerationState : Vector3State
    {
        public AccelerationState() {}

        public AccelerationState(float x, float y, float z) : base(x, y, z) {}
    }

    /// <summary>
    /// Gyroscope rotation rate.
    /// </summary>
    public class GyroState : Vector3State
    {
        public GyroState() {}

        public GyroState(float x, float y, float z) : base(x, y, z) {}
    }

    /// <summary>
    /// Device attitude as a quaternion: four floats.
    /// </summary>
    public class OrientationState : BMExternalisable
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public OrientationState() {}

        public OrientationState(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// Components go to Unity's constructor in x, y, z, w order, the same order as on the wire.
        /// </summary>
        public Quaternion ToQuaternion() { return new Quaternion(x, y, z, w); }

        public void WriteExternal(BMStream output)
        {
            output.WriteFloat(x);
            output.WriteFloat(y);
            output.WriteFloat(z);
            output.WriteFloat(w);
        }

        public void ReadExternal(BMStream input)
        {
            x = input.ReadFloat();
            y = input.ReadFloat();
            z = input.ReadFloat();
            w = input.ReadFloat();
        }
    }

    /// <summary>
    /// All touches of one moment: a count, then each TouchState.
    /// </summary>
    public class TouchSet : BMExternalisable
    {
        /// <summary>
        /// Starts empty so that WriteExternal on a new set writes a count of 0.
        /// </summary>
        public TouchState[] Touches = new TouchState[0];

        public TouchSet() {}

        public TouchSet(TouchState[] touches)
        {
            Touches = touches;
        }

        public void WriteExternal(BMStream output)
        {
            output.WriteInt(Touches.Length);
            foreach (TouchState touch in Touches)
            {
                touch.WriteExternal(output);
            }
        }

        public void ReadExternal(BMStream input)
        {
            int count = input.ReadInt();
            // A negative count fails before anything is allocated; a count of zero gives an empty
            // array.
            if (count < 0)
            {
                throw new BMStreamException("Invalid touch count " + count);
            }
            // Replaces the array instead of filling the old one, so a caller still holding the
            // previous Touches keeps its old contents.
            Touches = new TouchState[count];
            for (int i = 0; i < count; i++)
            {
                Touches[i] = new TouchState();
                Touches[i].ReadExternal(input);
            }
        }
    }

    public class Point
    {
        public float x;
        public float y;

        public Point(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// A new point each time, since callers change the one they get.
        /// </summary>
        public static Point ZERO
        {
            get { return new Point(0, 0); }
        }
    }

    /// <summary>
    /// Travels as its int value.
    /// </summary>
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Cancelled
    }

    public interface ITouchManager
    {
        /// <summary>
        /// May be null until SetTouches has been called, as in DefaultTouchManager and
        /// UnityTouchManager.
        /// </summary>
        TouchState[] touches { get; }
        void SetTouches(TouchState[] touches);
    }

    /// <summary>
    /// Keeps the last touches received.
    /// </summary>
    public class DefaultTouchManager : ITouchManager
    {
        /// <summary>
        /// Null until the first SetTouches.
        /// </summary>
        private TouchState[] current;

        public TouchState[] touches
        {
            get { return current; }
        }

        public void SetTouches(TouchState[] touches)
        {
            // Keeps the caller's array itself, so later changes to that array show through
            // touches.
            current = touches;
        }
    }
}
