/*
 * Lets a user pick which offer documents from a configured offer service stay locked, and stores
 * that choice as a text file of document IDs in the service's data folder. SetAppManager must
 * succeed first: it stores the app manager, casts the config and applies its extended properties
 * to this object. EditLockedOffers then wraps and sorts every document and marks those whose ID is
 * already in the file. It shows a multi-select dialog with those marked items preselected, and
 * rewrites the file only if the dialog returns true.
 */
#region Using Clauses

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GingerCore;
using GingerCore.Config;
using GingerWinForms;
using RaltaTec;

#endregion


namespace PMLibWinForms
{
	public class OfferServiceOnlineExporterLockSelector : IGingerComponent
	{
		#region Configuration

		private ConfigGingerComponent _config;

		[Configurable(typeof(ConfigService))]
		public int OfferServiceConfigID { get; set; }

		public int ConfigID
		{
			// Throws NullReferenceException until SetAppManager has stored a
			// ConfigGingerComponent.
			get { return _config.ID; }
		}

		public GingerAppManager AppManager { get; private set; }

		public void Dispose()
		{
			Release();
		}

		public string GetDescription()
		{
			return _config.Description;
		}

		public string GetDisplayName()
		{
			return _config.DisplayName;
		}

		public void Release()
		{
			if (AppManager != null)
			{
				AppManager = null;
			}
		}

		public bool SetAppManager(GingerAppManager value, ConfigItem config)
		{
			AppManager = value;
			if (AppManager == null)
			{
				return false;
			}
			// On a failed cast, AppManager stays set while _config is null, so ConfigID and the
			// description getters will throw.
			_config = config as ConfigGingerComponent;
			if (_config == null)
			{
				AppManager.SendConfigurationError(this, config);
				return false;
			}

			_config.GetExtendedConfigProperties().Apply(this);

			return true;
		}

		#endregion


		/// <summary>
		/// Compares display text with culture-sensitive string ordering, so two offers from one
		/// partner are ordered by their date text, not by the actual date.
		/// </summary>
		private static int CompareOfferWrappers(OfferWrapper w1, OfferWrapper w2)
		{
			return w1.ToString().CompareTo(w2.ToString());
		}


		public void EditLockedOffers()
		{
			IOfferService service = AppManager.GetService(OfferServiceConfigID) as IOfferService;
			if (service == null)
			{
				AppManager.SendConfigurationError("Не удалось найти сервис предложений с ID #" + OfferServiceConfigID);
				return;
			}

			//  Создаём полный список всех предложений
			List<OfferWrapper> fullList = new List<OfferWrapper>();
			foreach (IOfferDocument doc in service.OfferDocuments)
			{
				fullList.Add(new OfferWrapper(doc));
			}
			fullList.Sort(CompareOfferWrappers);

			//  Выделяем в отдельный список заблокированные предложения
			//  (которые до настоящего момента не были сделаны общедоступными).
			List<OfferWrapper> lockedList = new List<OfferWrapper>();
			string             path       = Path.Combine(service.GetDataPath(), "LockedOffers.txt");
			if (File.Exists(path))
			{
				string[] lockedFilenames = File.ReadAllLines(path);
				foreach (OfferWrapper wrapper in fullList)
				{
					// Each line must equal the ID text exactly, with no trimming, so a line with
					// trailing spaces never matches.
					if (lockedFilenames.Contains(wrapper.Doc.DocumentID.ToString(), StringComparer.CurrentCulture))
					{
						wrapper.Locked = true;
						lockedList.Add(wrapper);
					}
				}
			}

			//  Предлагаем пользователю снять / установить отметку блокировки
			List<object> selectedItems;
			if (InputUtils.SelectItems(
				fullList.ToArray(),
				"Выбор предложений",
				"Выберите предлдожения, которые НЕ ХОТИТЕ сделать общедоступными",
				out selectedItems,
				lockedList.ToArray(),
				null))
			{
				//  Формируем новый список заблокированных предложений и записываем его.
				List<string> lockedFilenames = new List<string>();
				for (int i = 0; i < selectedItems.Count; i++)
				{
					lockedFilenames.Add(((OfferWrapper)selectedItems[i]).Doc.DocumentID.ToString());
				}
				// The selection becomes the whole locked set: IDs in the old file with no current
				// document are dropped, and an empty selection writes an empty file.
				File.WriteAllLines(path, lockedFilenames.ToArray());
			}
		}
	}


	internal class OfferWrapper
	{
		private IOfferDocument _doc;

		public OfferWrapper(IOfferDocument doc)
		{
			_doc   = doc;
			Locked = false;
		}

		public IOfferDocument Doc
		{
			get { return _doc; }
		}

		public bool Locked { get; set; }

		public override string ToString()
		{
			// This text is both the dialog label and the sort key.
			return _doc.PartnerName + " от " + _doc.DocumentDate.ToShortDateString();
		}
	}
}
