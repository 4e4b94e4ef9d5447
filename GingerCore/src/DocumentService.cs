/*
 * A document service that holds only the app manager and its service configuration. SetAppManager
 * binds it: it keeps the manager, requires the config item to be a ConfigService, and applies the
 * extended config properties to this object. Release drops the manager reference. The start, end,
 * description and test members return nothing or empty results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GingerCore {
	public class DocumentService : IGingerService {
		#region Config
		private GingerCore.Config.ConfigService _config;
		/// <summary>
		/// Reads _config, so it is only usable once SetAppManager has accepted a ConfigService.
		/// </summary>
		public int ConfigID {
			get { return _config.ID; }
		}
		#endregion
		#region Config props
		#endregion
		#region Instance Props&Fields
		public GingerAppManager AppManager { get; private set; }
		#endregion
		#region Disposal
		public void Dispose() {
			this.Release();
		}
		#endregion

		#region Interfaces impl

		public string GetDescription() {
			return String.Empty;
		}

		public string GetDisplayName() {
			return String.Empty;
		}

		public void Release() {
			if (this.AppManager != null) {
				this.AppManager = null;
			}
		}

		public void RunEndWorkMethods() {
		}

		public void RunStartWorkMethods() {
		}

		/// <summary>
		/// Returns false for a null manager. It also returns false, after reporting through the
		/// manager, when the config item isn't a ConfigService. The manager is stored before these
		/// checks, so it stays set even when the config is rejected.
		/// </summary>
		public bool SetAppManager(GingerAppManager value, GingerCore.Config.ConfigItem config) {
			this.AppManager = value;
			if (this.AppManager == null)
				return false;
			this._config = config as GingerCore.Config.ConfigService;
			if (this._config == null) {
				AppManager.SendConfigurationError(this, config);
				return false;
			}
			// The extended properties are applied only after the config type has been checked,
			// because they come from the ConfigService.
			this._config.GetExtendedConfigProperties().Apply(this);
			return true;
		}
		public GingerCore.ConfigTestingResult[] TestConfig(GingerAppManager appManager, GingerCore.Config.ConfigItem config) {
			// Returns an empty array, so a configuration test of this service always reports no
			// results.
			List<ConfigTestingResult> result = new List<ConfigTestingResult>(0);
			return result.ToArray();
		}
		#endregion
	}
}
