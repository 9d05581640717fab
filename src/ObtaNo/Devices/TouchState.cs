/*
 * Holds one touch point and reads it from or writes it to a BMStream, keeping a copy of the
 * position divided by the screen size next to the raw one. ReadExternal fills the raw position,
 * screen size, phase and ID in wire order and then works out the normalised position. Assigning
 * position also works it out again, so the screen dimensions have to be set before position.
 */
using ObtaNo.IO;
using ObtaNo.Util;

namespace ObtaNo.Devices
{
    /// <summary>
    /// Touch record sent over the wire: floats x and y, then shorts for screen width and height,
    /// then ints for phase and touch ID.
    /// </summary>
    public class TouchState : BMExternalisable
    {
        private Point M_position;
        private TouchPhase M_phase;

        private Point normalisedPosition;
        private int M_touchID;

        private short screenWidth;
        private short screenHeight;

        public TouchState()
        {
            M_position = Point.ZERO;
            this.normalisedPosition = Point.ZERO;
        }

        /** Need to use these setters AFTER finished de-serialisation **/ 
        public short ScreenWidth { get { return this.screenWidth; } set { this.screenWidth = value; } }
        /// <summary>
        /// Neither setter recomputes NormalisedPosition, which changes only when position is
        /// assigned or ReadExternal finishes.
        /// </summary>
        public short ScreenHeight { get { return this.screenHeight; } set { this.screenHeight = value; } }

        public void WriteExternal(BMStream stream)
        {
            // The position is written as two floats, as ReadExternal reads it.
            stream.WriteFloat(M_position.x);
            stream.WriteFloat(M_position.y);
            stream.WriteShort(this.screenWidth);
            stream.WriteShort(this.screenHeight);
            stream.WriteInt((int)M_phase);
            stream.WriteInt(M_touchID);
        }
        public void ReadExternal(BMStream stream)
        {
            // A missing Point is replaced through the position setter, then its x and y are
            // overwritten in place from the stream.
            if (M_position == null)
            {
                this.position = Point.ZERO;
            }
            position.x = stream.ReadFloat();
            position.y = stream.ReadFloat();

            this.screenWidth = stream.ReadShort();
            this.screenHeight = stream.ReadShort();

            this.M_phase = (TouchPhase) stream.ReadInt();
            M_touchID = stream.ReadInt();
            // Runs last because it needs both the position and the screen size just read: x 160 on
            // a width of 320 gives 0.5.
            this.NormalisePosition();
        }


        protected void NormalisePosition()
        {
            if (this.normalisedPosition == null)
            {
                this.normalisedPosition = Point.ZERO;
            }
            // The division is floating point, so a zero width or height gives infinity or NaN
            // rather than an exception.
            this.normalisedPosition.x = (this.M_position.x / this.screenWidth);
            this.normalisedPosition.y = (this.M_position.y / this.screenHeight);
        }

        public override string ToString()
        {
            return "TouchData [" + M_position.x + ", " + position.y + "]";
        }

        public Point position
        {
            get { return M_position; }
            set
            {
                this.M_position = value;
                this.NormalisePosition();
            }
        }

        public Point NormalisedPosition
        {
            get { return this.normalisedPosition; }
        }

        public TouchPhase phase
        {
            get { return M_phase; }
            set { this.M_phase = value; }
        }

        public void setPhase(int p) 
        {
            this.phase = (TouchPhase) p;
        }

        public int touchID
        {
            get { return M_touchID; }
            set { this.M_touchID = value; }
        }

        /// <summary>
        /// The copy carries position, touch ID and the given phase; its screen width and height
        /// stay at zero.
        /// </summary>
        public TouchState clone(int newPhase)
        {
            TouchState ts = new TouchState();
            ts.position = this.position;
            ts.touchID = touchID;
            ts.phase = (TouchPhase)newPhase;
            return ts;
        }
    }
}
