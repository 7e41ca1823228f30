/*
 * Wraps an optional ILogger so callers can log debug, error and info messages and exceptions
 * without null checks; each call is silently dropped when no logger was supplied.
 */
using System;
using EvmeDex.Platform.SourceControl;

namespace EvmeDex.Platform.SourceControl.SubversionPlugin {
    internal class LoggerHelper {
        /// <summary>
        /// Assigned only in the constructor and may be null, which each method checks before
        /// forwarding.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Passing null is allowed and makes every logging method a no-op.
        /// </summary>
        internal LoggerHelper(ILogger logger) {
            this._logger = logger;
        }

        public void LogDebug(string message) {
            if (_logger != null) {
                _logger.LogDebug(message);
            }
        }

        public void LogError(string message) {
            if (_logger != null) {
                _logger.LogError(message);
            }
        }

        public void LogException(Exception ex) {
            if (_logger != null) {
                _logger.LogException(ex);
            }
        }

        public void LogInfo(string message) {
            if (_logger != null) {
                _logger.LogInfo(message);
            }
        }
    }
}
