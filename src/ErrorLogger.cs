/*
 * Collects the message of every MSBuild error event into a list, in the order raised, so the
 * caller can read it through Errors after a build. Only errors are subscribed to, and Parameters
 * and Verbosity are just stored.
 */
using System.Collections.Generic;
using Microsoft.Build.Framework;

namespace DungeonMans {
    class ErrorLogger : ILogger {
        List<string> errors = new List<string>();
        private string parameters;
        LoggerVerbosity verbosity = LoggerVerbosity.Normal;

        public void Initialize(IEventSource eventSource) {
            // With a null event source nothing is subscribed and Errors stays empty.
            if (null != eventSource) {
                eventSource.ErrorRaised += new BuildErrorEventHandler(this.ErrorRaised);
            }
        }

        public void Shutdown() {
            
        }
        private void ErrorRaised(object sender, BuildErrorEventArgs e) {
            errors.Add(e.Message);
        }
        public List<string> Errors {
            get { return errors; }
        }

        string ILogger.Parameters {
            get {
                return this.parameters;
            }
            set {
                this.parameters = value;
            }
        }

        LoggerVerbosity ILogger.Verbosity {
            get {
                return verbosity;
            }
            set {
                this.verbosity = value;
            }
        }
    }
}
