namespace Telnedex.GUI.Apps.TelnedexUpdater.Events
{
    using Telnedex.GUI.Apps.TelnedexUpdater.Model.Update;

    /// <summary>
    /// This is the class for event arguments for the UpdateState class.
    /// </summary>
    public class StateManagerEventArgs
    {

        private UpdateState state;

        /// <summary>
        /// Read-only once constructed. Because the class does not derive from EventArgs, it cannot
        /// be used with EventHandler&lt;T&gt; on .NET 4.0.
        /// </summary>
        public UpdateState State
        {
            get
            {
                return state;
            }
        } // *** end State

        public StateManagerEventArgs( UpdateState value )
        {
            state = value;

        } // **** end constructor

    } // **** end class StateManagerEventArgs

}// ****** end Telnedex.GUI.Apps.TelnedexUpdater.Events
