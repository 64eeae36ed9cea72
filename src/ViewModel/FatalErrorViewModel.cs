/*
 * Wraps the exception that stopped the updater and turns it into three display strings: a caption
 * and an explanation taken from resources, and a full text built from the exception. Each string
 * is rebuilt on every read.
 */
namespace Telnedex.GUI.Apps.TelnedexUpdater.ViewModel
{
    using Telnedex.GUI.Apps.TelnedexUpdater.GlobalResources;
    using System;  // for Exception

    public class FatalErrorViewModel
    {
        /// <summary>
        /// Set only by the constructor; only FullText reads it.
        /// </summary>
        private Exception exception;

        /// <summary>
        /// Constructor for FatalErrorViewModel
        /// </summary>
        public FatalErrorViewModel(Exception fatalException)
        {
            exception = fatalException;
            
        }// ***** end FatalErrorViewModel *****

        public string Caption
        {
            get
            {
                return string.Format( "Updater - {0}", Resources.VM_UnexpectedError );
            }
        }

        public string Explanation
        {
            get
            {
                return Resources.VM_FatalExplanation;
            }
        }

        public string FullText
        {
            get
            {
                // For an InvalidOperationException with message "x", this gives "Exception,
                // type=System.InvalidOperationException", then "Message=[x]", then "FullText=["
                // with the stack trace and "].", each part on its own line.
                return string.Format( "Exception, type={0}\nMessage=[{1}]\nFullText=[{2}].", exception.GetType().ToString(),
                                                                                             exception.Message, 
                                                                                             exception.ToString() );
            }
        }

    }// ****** end class FatalErrorViewModel

}// ****** end namespace Telnedex.GUI.Apps.TelnedexUpdater.ViewModel
