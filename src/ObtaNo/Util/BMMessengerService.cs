using System.Collections.Generic;

namespace ObtaNo.Util
{
    /// <summary>
    /// Actions posted from any thread run in posting order on whichever thread calls
    /// ProcessMessages.
    /// </summary>
    public class BMMessengerService
    {
        // Network threads use this lock before accessing the pending messages.
        private readonly object messageLock = new object();

        // These are the pending messages to be sent.  Queue up pending messages
        // and run all of them in ProcessMessages.
        private List<System.Action> pendingActions;

        // The buffer of sent messages.
        private List<System.Action> previousActions;

        protected BMMessengerService()
        {
            IO.NetChannel.messengerService = this;
            this.pendingActions = new List<System.Action>();
            this.previousActions = new List<System.Action>();
        }

        protected static BMMessengerService _instance = new BMMessengerService();

        public static BMMessengerService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BMMessengerService();
                }
                return _instance;
            }
        }

        public void ProcessMessages()
        {
            lock (this.messageLock)
            {
                // Copy the pending messages to the "processing" buffer, and make the
                // (now empty) pending buffer into the new processing buffer.  This
                // is generally faster than copying each item discretely, and
                // avoids any unnecessary object creation.
                var temporaryActions = this.pendingActions;
                this.pendingActions = this.previousActions;
                this.previousActions = temporaryActions;
            }

            // The lock is released before running, so an action may call PostAction; such actions
            // go into the new pending list and run on the next ProcessMessages call.
            foreach (var action in this.previousActions)
            {
                action();
            }

            // This list becomes the pending list at the next swap, so it must be emptied here or
            // these actions would run again.
            this.previousActions.Clear();
        }

        public void PostAction(System.Action action)
        {
            lock (this.messageLock)
            {
                this.pendingActions.Add(action);
            }
        }

        public static void Post(System.Action action)
        {
            Instance.PostAction(action);
        }
    }
}
