/*
 * Holds one error message and its level, starting as an empty message at info level. Each SetError
 * call overwrites both values, so only the latest error is kept.
 */
using GingerCore.Config;
namespace GingerCore {
	public class ErrorMessageHandler {
		#region Fields
		private string _error;
		private MessageLevel _level;
		#endregion
		#region Ctor
		public ErrorMessageHandler() {
			this._error = string.Empty;
			this._level = MessageLevel.info;
		}
		#endregion
		#region Instance methods
		public void SetError(string msg, MessageLevel level) {
			this._error = msg;
			this._level = level;
		}
		#endregion
		#region Properties
		public string Error {
			get {
				return _error;
			}
		}
		public MessageLevel Level {
			get {
				return _level;
			}
		}
		#endregion
	}
}
