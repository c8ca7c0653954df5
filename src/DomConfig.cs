/*
 * Holds the application's settings in a document managed by the base class and derives storage
 * paths from them. The constructor calls LoadConfigData, which reads each setting by its XML key,
 * then builds the poll data and documents paths and creates directories as needed. SaveConfigData
 * writes the same keys back and calls Save, so changes made through the accessors reach the
 * document only after that call.
 */
using System.IO;
using GloveboxLib;

namespace SmsVoter
{
	public class DomConfig : GloveboxLib.DomBase
	{
		/// <summary>
		/// Every name except PollCfgFileName starts with a backslash so it can be appended straight
		/// onto a directory path, as LoadConfigData does with PollDataDir.
		/// </summary>
		public const string PollDataDir = @"\SMSVoter";
		public const string PollDBName = @"\PollData.sdf";
		public const string PollCfgFileName = "Polls.xml";
		public const string LogFileName = @"\PollErrLog.csv";

        public DomConfig(string domFilePath, string domFileName)
            : base(domFilePath, domFileName)
        {
            LoadConfigData();
        }
		#region Variables

		// base persisted members:
		private bool filterEnabled = true;
		private string filterChar = "?";
		/// <summary>
		/// LoadConfigData and SaveConfigData read and write only element 0.
		/// </summary>
		private string[] testPhoneNumbers = new string[] {"+14250010001"};
		private bool testsEnabled;
		private bool logBadVote = false;
		// volatile (derived) members:
		private bool useStorageCard = true;
		private string smsVotePollDataPath;
		private string myDocumentsPath;

		private const string XmlFilterEnabled = "FilterEnabled";
		private const string XmlFilterChar = "FilterChar";
		private const string XmlPhone0 = "Phone0";
		private const string XmlTestsEnabled = "TestsEnabled";
		private const string XmlLogBadVote = "LogBadVote";
		private const string XmlUseStorageCard = "UseStorageCard";

		#endregion
		#region Public Members
		#region Accessors

		internal bool FilterEnabled
		{
			set {filterEnabled = value;}
			get {return filterEnabled;}
		}

		internal string FilterChar
		{
			get {return filterChar;}
			set {filterChar = value;}
		}

		internal bool UseStorageCard
		{
			set {useStorageCard = value;}
			get {return useStorageCard;}
		}

		internal string[] TestPhoneNumbers
		{
			get {return testPhoneNumbers;}
		}

		internal bool TestsEnabled
		{
			set {testsEnabled = value;}
			get {return testsEnabled;}
		}

		internal bool LogBadVote
		{
			set {logBadVote = value;}
			get {return logBadVote;}
		}

		internal string SmsVotePollDataPath
		{
			get {return smsVotePollDataPath;}
		}

		public string MyDocumentsPath
		{
			get {return myDocumentsPath;}
		}

		#endregion
		#endregion
		#region Public Methods

        internal void LoadConfigData()
        {
            filterEnabled = GetValue(XmlFilterEnabled, null, filterEnabled);
            filterChar = GetValue(XmlFilterChar, null, filterChar);
            testPhoneNumbers[0] = GetValue(XmlPhone0, null, testPhoneNumbers[0]);
            testsEnabled = GetValue(XmlTestsEnabled, null, testsEnabled);
            logBadVote = GetValue(XmlLogBadVote, null, logBadVote);
            useStorageCard = GetValue(XmlUseStorageCard, null, useStorageCard);
            string[] storageCardNames = Platform.GetStorageCardNames();
			string appDataPath;
            // With a card present and useStorageCard set, data goes under the first card name
            // returned; a card named Storage Card gives \Storage Card\Application Data and a poll
            // data path of \Storage Card\Application Data\SMSVoter. Otherwise the device's own
            // \Application Data is used.
            if (storageCardNames.Length > 0 && useStorageCard)
			{
				appDataPath = @"\" + storageCardNames[0] + @"\Application Data"; 
			}
			else
			{
				appDataPath = @"\Application Data"; 
			}
			if (!Directory.Exists(appDataPath))
			{
				Directory.CreateDirectory(appDataPath);
			}
			smsVotePollDataPath = appDataPath + PollDataDir;
            if (storageCardNames.Length > 0 && useStorageCard)
			{
				// The same card choice prefixes State.myDocumentsPath, so the documents folder
				// follows the data folder onto the card.
				myDocumentsPath = @"\" + storageCardNames[0] + State.myDocumentsPath;
			}
			else
			{
				myDocumentsPath = State.myDocumentsPath;
			}
			if (! Directory.Exists(myDocumentsPath))
			{
				Directory.CreateDirectory(myDocumentsPath);
			}
        }

		internal void SaveConfigData()
		{
            // Booleans are stored as their ToString text, True or False.
            SetValue(XmlFilterEnabled, null, filterEnabled.ToString());
            SetValue(XmlFilterChar, null, filterChar);
            SetValue(XmlPhone0, null, testPhoneNumbers[0]);
            SetValue(XmlTestsEnabled, null, testsEnabled.ToString());
            SetValue(XmlLogBadVote, null, logBadVote.ToString());
            SetValue(XmlUseStorageCard, null, useStorageCard.ToString());
			Save();
		}

		#endregion
	}
}
