/*
 * Builds one detector per offer document of a service, loads mail headers from the receive
 * accounts into one shared collection, and lets each detector pick a message and an attachment
 * from it. LoadOffers or QuickCheckAndLoadOffersNoEvents must run first, because they set Service
 * and fill the list; ReloadOffers and Detect then reuse the stored accounts, collection and
 * detectors. Detectors that found a message with a valid mapping go into a selection set. The user
 * can toggle that set per index, and RunSelectedUpdate applies it to the documents. Index-based
 * getters feed a per-row display of each chosen message.
 */
using System;
using System.Collections.Generic;
using GingerCore.Mail;
using RaltaTec.ZenlaToCore;

namespace RaltaTec
{
    public class OfferMailDetectList : List<OfferMailDetector>
    {
        /// <summary>
        /// Subset of this list's detectors marked for update; Detect and ChangeSelected keep each
        /// detector in it at most once.
        /// </summary>
        private readonly List<OfferMailDetector> _selectedDetectors = new List<OfferMailDetector>();
        /// <summary>
        /// Headers merged from all used accounts; each detector picks its messages from an array
        /// snapshot of it.
        /// </summary>
        private readonly MailMessageInfoCollection _collection = new MailMessageInfoCollection();
        public IOfferService Service { get; private set; }
        /// <summary>
        /// Accounts from the last LoadOffers, reused by ReloadOffers so that a reload reads the
        /// same mailboxes.
        /// </summary>
        private MailAccount[] _usedAccounts = null;

        public event EventHandler NotReadyForSelect;
        public event EventHandler NotReadyForAutoDwnload;
        public event EventHandler StartUpdate;
        public event EventHandler EndUpdate;

        /// <summary>
        /// The start date is the earliest document date, but no earlier than period days before
        /// today. With period 10, documents dated 30 and 3 days ago give 10 days ago. A single
        /// document dated 3 days ago gives 3 days ago. With no documents the date stays at the
        /// current time. The returned date is what a caller later passes to ReloadOffers or to the
        /// quick check.
        /// </summary>
        public DateTime LoadOffers(IOfferService service, int period = 10, MailAccount selectedAccount = null)
        {
            Service = service;
            Service.AppManager.WaitBegin("Идет загрузка...");
            DateTime beginDate=DateTime.Now;
            for (int i = 0; i < service.OfferDocuments.Count; i++)
            {
                if (service.OfferDocuments[i].DocumentDate < beginDate)
                    beginDate = service.OfferDocuments[i].DocumentDate;
                Add(service.OfferDocuments[i].GetDetector());
            }
            if (beginDate < DateTime.Today.AddDays(period * -1))
                beginDate = DateTime.Today.AddDays(period * -1);

            MailAccount[] availableMailAccounts = null;
            // A given account narrows loading to that one mailbox; otherwise every available
            // receive account is read.
            if (selectedAccount == null)
                availableMailAccounts = Service.MailService.GetAvailableRecieveMailAccount();
            else
                availableMailAccounts = new MailAccount[] { selectedAccount };
            _usedAccounts = availableMailAccounts;

            // Cleared before merging so that headers from an earlier load do not remain.
            _collection.Clear();
            for (int i = 0; i < availableMailAccounts.Length; i++)
            {
                _collection.Merge(Service.MailService.LoadMessageHeadersCollectionSince(availableMailAccounts[i], beginDate));
            }
            Service.AppManager.WaitEnd();
            Service.AppManager.WaitBegin("Автоопределение...");
            // Detection runs only after all accounts are merged, since each detector looks at the
            // whole collection.
            for (int i = 0; i < Count; i++)
                Detect(i);
            Service.AppManager.WaitEnd();
            SortByPartner();
            return beginDate;
        }
        /// <summary>
        /// Does the same loading and detection without wait notices or sorting. It reads every
        /// available receive account rather than the stored ones. It then updates each selected
        /// document at once, passing false as the last argument. If updatedList is given, it is
        /// emptied and then receives the documents whose update reported success. Service is set
        /// only when none is stored yet.
        /// </summary>
        public void QuickCheckAndLoadOffersNoEvents(IOfferService service, DateTime beginDate, List<IOfferDocument> updatedList = null)
        {
            if (Service == null)
                Service = service;
            for (int i = 0; i < service.OfferDocuments.Count; i++)
            {
                Add(service.OfferDocuments[i].GetDetector());
            }
            MailAccount[] availableMailAccounts = Service.MailService.GetAvailableRecieveMailAccount();

            _collection.Clear();
            for (int i = 0; i < availableMailAccounts.Length; i++)
            {
                _collection.Merge(Service.MailService.LoadMessageHeadersCollectionSince(availableMailAccounts[i], beginDate));
            }

            for (int i = 0; i < Count; i++)
                Detect(i);
            if (updatedList != null)
                updatedList.Clear();
            for (int i = 0; i < _selectedDetectors.Count; i++)
            {
                if (Service.UpdateDocumentFromMailInfo(_selectedDetectors[i].SelectedMessage, _selectedDetectors[i].Document, _selectedDetectors[i].SelectedFileName, false))
                    if (updatedList != null)
                        updatedList.Add(_selectedDetectors[i].Document);
            }

        }

        public void ReloadOffers(DateTime begin)
        {
            // Without a prior LoadOffers, falls back to every available receive account.
            if (_usedAccounts == null)
            {
                _usedAccounts = Service.MailService.GetAvailableRecieveMailAccount();

            }

            // The selection is emptied so that only detectors re-detected below are selected
            // again.
            _selectedDetectors.Clear();
            _collection.Clear();
            Service.AppManager.WaitBegin("Идет загрузка...");
            for (int i = 0; i < _usedAccounts.Length; i++)
            {
                _collection.Merge(Service.MailService.LoadMessageHeadersCollectionSince(_usedAccounts[i], begin));
            }
            Service.AppManager.WaitEnd();
            Service.AppManager.WaitBegin("Автоопределение...");
            for (int i = 0; i < Count; i++)
                Detect(i);
            Service.AppManager.WaitEnd();
            SortByPartner();
        }

        /// <summary>
        /// The detector is dropped from the selection first, so one that no longer finds a message
        /// or mapping ends up unselected. It is re-added only when a message was chosen and
        /// OfferRowsLoaderUtil reports a valid mapping for its document and file name.
        /// </summary>
        public void Detect(int index)
        {
            OfferMailDetector d = this[index];
            if (_selectedDetectors.Contains(d))
                _selectedDetectors.Remove(d);
            d.SelectMessages(_collection.ToArray());
            if (d.SelectedMessage != null)
                if (OfferRowsLoaderUtil.HasValidMapping(d.Document, d.SelectedFileName))
                    _selectedDetectors.Add(d);
        }

        /// <summary>
        /// Also empties the selection and the header collection. It hides the base Clear, so it
        /// runs only when called through this type.
        /// </summary>
        public void Clear()
        {
            _selectedDetectors.Clear();
            _collection.Clear();
            base.Clear();

        }
        public string GetPartnerName(int index)
        {
            return this[index].Document.PartnerName;
        }
        public DateTime GetOfferDate(int index)
        {
            return this[index].Document.DocumentDate;
        }

        public bool GetSelected(int index)
        {
            return _selectedDetectors.Contains(this[index]);
        }

        /// <summary>
        /// Toggles selection. Adding needs a chosen message and file name (IsReady) and a mapper
        /// for that file (IsReadyAuto); otherwise the matching event is raised and nothing changes.
        /// </summary>
        public void ChangeSelected(int index)
        {
            if (_selectedDetectors.Contains(this[index]))
                _selectedDetectors.Remove(this[index]);
            else
            {
                if (this[index].IsReady())
                    if (this[index].IsReadyAuto())
                        _selectedDetectors.Add(this[index]);
                    else
                        NotReadyForAutoDwnload?.Invoke(this, new EventArgs());
                else
                    NotReadyForSelect?.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Validated count followed by the available count in brackets; 2 validated of 5 available
        /// gives "2 (5)".
        /// </summary>
        public string GetAvailableAndValidatedMailCountString(int index)
        {
            return this[index].ValidatedMessages.Count.ToString() + " (" + this[index].AvailableMessages.Count.ToString() + ")";
        }

        public MailMessageInfo GetSelectedMessage(int index)
        {
            return this[index].SelectedMessage;
        }
        public DateTime? GetSelectedMessageDate(int index)
        {
            MailMessageInfo info = GetSelectedMessage(index);
            if (info == null)
                return null;
            return info.Date;
        }

        public string GetSelectedMesssageSubject(int index)
        {
            MailMessageInfo info = GetSelectedMessage(index);
            if (info == null)
                return null;
            return info.Subject;
        }

        public string GetSelectedMessageAttachmentFileName(int index)
        {
            if (GetSelectedMessage(index) == null)
                return null;
            return this[index].SelectedFileName;
        }

        /// <summary>
        /// Finds the message's account by its AccountID and returns that account's address, or null
        /// when there is no message or no such account.
        /// </summary>
        public string GetSelectedMessageMailAccountName(int index)
        {
            MailMessageInfo info = GetSelectedMessage(index);
            if (info == null)
                return null;
            MailAccount macc = Service.MailService.AccountManager.Find(info.AccountID);
            if (macc == null)
                return null;
            return macc.Email;
        }

        public string GetSelectedMessageSender(int index)
        {
            MailMessageInfo info = GetSelectedMessage(index);
            if (info == null)
                return null;
            return info.FromFormatted;
        }

        /// <summary>
        /// Checks run in order: missing address, then invalid address. With no chosen message, the
        /// text depends on whether any messages came from that address and whether any of them
        /// passed validation. A chosen message returns the comment set during detection.
        /// </summary>
        public string GetSelectedMessageComment(int index)
        {
            if (string.IsNullOrEmpty(this[index].MailAdress))
                return "Нет адреса эл. почты";
            if (!MailService.IsValidEmail(this[index].MailAdress))
                return "Некорректный адрес " + this[index].MailAdress;

            MailMessageInfo info = GetSelectedMessage(index);
            if (info == null)
            {
                if (this[index].AvailableMessages.Count > 0)
                {
                    if (this[index].ValidatedMessages.Count > 0)
                        return "Загружено самое последнее предложение";
                    else
                        return "Подходящих писем с предложениями не найдено";
                }
                return "Сообщения от " + this[index].MailAdress + " не найдены";
            }

            return info.Comment;
        }

        /// <summary>
        /// Returns how many selected documents failed to update. Here true is passed as the last
        /// argument, unlike the quick check. StartUpdate and EndUpdate bracket the loop.
        /// </summary>
        public int RunSelectedUpdate()
        {
            int failedCount = 0;
            StartUpdate?.Invoke(this, new EventArgs());
            for (int i = 0; i < _selectedDetectors.Count; i++)
            {
                if (!Service.UpdateDocumentFromMailInfo(_selectedDetectors[i].SelectedMessage, _selectedDetectors[i].Document, _selectedDetectors[i].SelectedFileName, true))
                    failedCount++;
            }

            EndUpdate?.Invoke(this, new EventArgs());
            return failedCount;
        }

        /// <summary>
        /// string.CompareTo is culture-sensitive, and List.Sort is not stable, so detectors with
        /// equal partner names may change order.
        /// </summary>
        static int CompareByPartner(OfferMailDetector d1, OfferMailDetector d2)
        {
            return d1.Document.PartnerName.CompareTo(d2.Document.PartnerName);
        }

        static int CompareByDate(OfferMailDetector d1, OfferMailDetector d2)
        {
            return d1.Document.DocumentDate.CompareTo(d2.Document.DocumentDate);
        }

        public void SortByPartner()
        {
            Sort(CompareByPartner);
        }
        public void SortByDate()
        {
            Sort(CompareByDate);
        }

        /// <summary>
        /// Returns the live collection itself, so changes made by a caller affect what Detect sees.
        /// </summary>
        public MailMessageInfoCollection Messages
        {
            get { return _collection; }
        }
    }
}
