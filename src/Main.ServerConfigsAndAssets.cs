/*
 * Sets up the client's server connection, its configuration, localization, purchasing and asset
 * bundles. InitServer picks the server and chat URLs from the build branch, shifts
 * SaveDataUtil.NEW_DEV_SAVE_VERSION, fills a ServerInitValues for a new ServerNXMREST and then
 * runs contentCheck. contentCheck only records a result in GlobalVars.FRUIT_TREE_VERTEX_BREAK, and
 * FruitTreeVertexCheck later turns that flag into a popup. InitConfigs produces gameConfig, which
 * InitAssets reads through gameConfig.bundles, so configs must load before assets. Failures share
 * one pattern: a confirm popup whose action is SoftReset, plus GlobalVars.inPersistenceError set
 * to true.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

public partial class Main : MonoBehaviour {
	/// <summary>
	/// Both URLs start from NXM_BASE_URL; Dev and any branch without a case keep that default. Each
	/// case adds to a static with +=, so calling InitServer twice stacks the offset.
	/// </summary>
	private void InitServer()
	{

		string baseURL = Util.DecodeString(NXM_BASE_URL);
		string chatURL = Util.DecodeString(NXM_BASE_URL);
		string appURLPrefix = TELRILIO_GAME_NAME_CALLALIO;
		string wwURL = Util.DecodeString(WW_BASE_URL);
		string replayURL = Util.DecodeString(REPLAY_LOG_BASE_URL);

		// A branch that matches no case changes no URL and leaves NEW_DEV_SAVE_VERSION as it is.
		switch (buildVersion.Branch)
		{
			case BuildVersion.BuildBranch.Dev:
				DBG.Log("Executing client from DEV branch", DBG.LogSeverity.INFO, DBG.Category.System);
				// Dev branches add 10000; the other cases add 20000, 25000, 30000, 50000 or 62000.
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 10000;
				break;

			case BuildVersion.BuildBranch.Design:
			case BuildVersion.BuildBranch.QA:
			case BuildVersion.BuildBranch.QAAsia:
			case BuildVersion.BuildBranch.QAAsiaADK:
			case BuildVersion.BuildBranch.SixZero:
			case BuildVersion.BuildBranch.SixZeroAsia:
			case BuildVersion.BuildBranch.SixZeroAsiaADK:
			case BuildVersion.BuildBranch.SixOne:
			case BuildVersion.BuildBranch.SixOneAsia:
			case BuildVersion.BuildBranch.SixOneAsiaADK:
			case BuildVersion.BuildBranch.SixTwo:
			case BuildVersion.BuildBranch.SixTwoAsia:
			case BuildVersion.BuildBranch.SixTwoAsiaADK:
			case BuildVersion.BuildBranch.SixThree:
			case BuildVersion.BuildBranch.SixThreeAsia:
			case BuildVersion.BuildBranch.SixThreeAsiaADK:
				DBG.Log("Executing client from QA branch", DBG.LogSeverity.INFO, DBG.Category.System);
					// This block serves every Design, QA and numbered QA branch listed above it;
					// chat then goes to the same host as the base URL.
					baseURL = Util.DecodeString(NXM_WW_URL);
					chatURL = baseURL;
					SaveDataUtil.NEW_DEV_SAVE_VERSION += 20000;
					break;
			case BuildVersion.BuildBranch.QAPAST:
				DBG.Log("Executing client from QA PAST branch", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(QA_PAST_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 20000;
				break;
			case BuildVersion.BuildBranch.QAADK:
				DBG.Log("Executing client from QA branch", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_QA_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 20000;
				break;
			case BuildVersion.BuildBranch.EventSys:
				DBG.Log("Executing client using EventSys pool", DBG.LogSeverity.INFO, DBG.Category.System);
				// The EventSys URL is used as stored and is not passed through Util.DecodeString
				// like the other constants.
				baseURL = TELRILIO_EVENTSYS_URL;
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 25000;
				break;

			case BuildVersion.BuildBranch.Automation:
				DBG.Log("Executing client from Automation branch", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_QA2_URL);
				chatURL = Util.DecodeString(NXM_QA2_CHAT_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 30000;
				break;
			case BuildVersion.BuildBranch.QAPROD:
				DBG.Log("Executing client from Automation branch", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_QA_PROD_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 30000;
				break;

			case BuildVersion.BuildBranch.Live:
			case BuildVersion.BuildBranch.LiveADK:
			case BuildVersion.BuildBranch.LiveAsia:
			case BuildVersion.BuildBranch.LiveADKAsia:
				DBG.Log("Executing client from LIVE branch", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_LIVE_SERVER);
				chatURL = Util.DecodeString(NXM_LIVE_CHAT_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 30000;
				break;

			case BuildVersion.BuildBranch.Stage:
				DBG.Log("Executing client from STAGE branch", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_STAGE_URL);
				chatURL = Util.DecodeString(NXM_LIVE_CHAT_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 30000;
				break;
			case BuildVersion.BuildBranch.Internal:
				DBG.Log("Executing client from Internal Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_WW_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 20000;
				break;

			// This case sets only baseURL, so chatURL keeps the NXM_BASE_URL value. The same
			// holds for the other cases here that do not assign chatURL.
			case BuildVersion.BuildBranch.TagDev:
				DBG.Log("Executing client from TagDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_TAG_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;

			case BuildVersion.BuildBranch.TagNewDev:
				DBG.Log("Executing client from TagNewDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_TAG_NEW_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.DevBox1:
				DBG.Log("Executing client from DevBox1 Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_DEV_BOX_ONE_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.ScottDev:
				DBG.Log("Executing client from AveryDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_SCOTT_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 30000;
				break;
			case BuildVersion.BuildBranch.TristanDev:
				DBG.Log("Executing client from BlakeDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_TRISTAN_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.KaylaDev:
				DBG.Log("Executing client from CaseyDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_KAYLA_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.PisanoDev:
				DBG.Log("Executing client from DorianDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_PISANO_URL);
				// This case adds 62000, where the similar cases around it add 50000.
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 62000;
				break;
			case BuildVersion.BuildBranch.AlejandroDev:
				DBG.Log("Executing client from EllisDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_ALEJANDRO_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.FeliciaDev:
				DBG.Log("Executing client from FrankieDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_FELICIA_URL);
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.SarahDev:
				DBG.Log("Executing client from GaleDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_SARAH_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.ZackDev:
				DBG.Log("Executing client from HarperDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_ZACK_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.KelseyDev:
				DBG.Log("Executing client from IndigoDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_KELSEY_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.MooseDev:
				DBG.Log("Executing client from JulesDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_MOOSE_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.MilotaDev:
				DBG.Log("Executing client from KitDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_MILOTA_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.RebeccaDev:
				DBG.Log("Executing client from LaneDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_REBECCA_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.FeblesDev:
				DBG.Log("Executing client from MorganDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_FEBLES_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
			case BuildVersion.BuildBranch.FroehlichDev:
				DBG.Log("Executing client from NoelDev Pool", DBG.LogSeverity.INFO, DBG.Category.System);
				baseURL = Util.DecodeString(NXM_FROEHLICH_URL);
				chatURL = baseURL;
				SaveDataUtil.NEW_DEV_SAVE_VERSION += 50000;
				break;
		}

		DBG.Log("Using TELRILIO login", DBG.LogSeverity.INFO);
		qstart = DateTime.Now;
		m_server = new ServerNXMREST();

		// Starting from default(ServerInitValues) leaves every field not assigned below at its
		// default value.
		ServerInitValues initVals = default(ServerInitValues);
		initVals.apiVersion = TELRILIO_SERVER_VERSION;
		// A slash is appended to the base, chat and app URLs, so a base of "host" becomes "host/".
		initVals.baseURL = baseURL + "/";
		initVals.chatURL = chatURL + "/";
		initVals.appURLPrefix = appURLPrefix + "/";
		// wwURL is built from the branch-chosen baseURL plus the decoded WW path, so changing a
		// branch's baseURL also moves wwURL; the replay URL gets no added slash.
		initVals.wwURL = baseURL + "/" + wwURL;
		initVals.replayLogURL = replayURL;

		if (Util.IsShipBuild())
		{
			// Ship builds derive appVersion from the major version, for example VersionMajor 42
			// gives "10042"; other builds send the fixed TELRILIO_APP_VERSION.
			initVals.appVersion = (buildVersion.VersionMajor + 10000).ToString();
		}
		else
		{
			initVals.appVersion = TELRILIO_APP_VERSION;
		}

		initVals.configVersion = TELRILIO_CONFIG_VERSION;
		initVals.buildHash = TELRILIO_BUILD_HASH;
		initVals.s3URL = Util.DecodeString(S3_CONFIG_URL);
		initVals.isToolServer = false;
		// The server receives this delegate and calls it with a URL, the transport data and the
		// post body; the string it returns is the URL to use.
		initVals.auth_func = new PostAuthFunc(CALLALIOPostAuthFunc_threaded);
		m_server.Init(initVals);
		// contentCheck runs only after m_server.Init has returned.
		contentCheck();
	}

	/// <summary>
	/// Loads Java classes and calls Java methods by names read from GlobalVars byte arrays as
	/// ASCII, then walks an array of entries. Each entry's bytes are run through a factory, and the
	/// resulting bytes are Base64-encoded and compared with GlobalVars.FRUIT_TREE_VERTEX_COUNT. One
	/// matching entry is enough. Any exception is logged and leaves drawSuccess false, which sets
	/// the break flag.
	/// </summary>
	private void contentCheck ()
	{
		bool drawSuccess = false;
		try
		{
			AndroidJavaClass hostClass = new AndroidJavaClass (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_pixels));
			AndroidJavaObject hostObject = hostClass.GetStatic<AndroidJavaObject> (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_pixel_count));
			AndroidJavaObject managerObject = hostObject.Call<AndroidJavaObject> (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_vertex_count));
			string nameValue = hostObject.Call<string> (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_shader_count));
			int flags = 64;
			AndroidJavaObject infoObject = managerObject.Call<AndroidJavaObject> (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_shaders), nameValue, flags);
			AndroidJavaObject[] entries = infoObject.Get<AndroidJavaObject[]> (System.Text.Encoding.ASCII.GetString (GlobalVars.fruit_pixel_count));
			foreach (AndroidJavaObject entry in entries)
			{
				byte[] entryBytes = entry.Call<byte[]> (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_pixel_offset));
				AndroidJavaObject inputStream = new AndroidJavaObject (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_vertex_offset), new object[]{ entryBytes });
				AndroidJavaClass factoryClass = new AndroidJavaClass (System.Text.Encoding.ASCII.GetString (GlobalVars.fruit_shader_index));
				AndroidJavaObject factory = factoryClass.CallStatic<AndroidJavaObject> (System.Text.Encoding.ASCII.GetString (GlobalVars.deer_shader_offset), System.Text.Encoding.ASCII.GetString (GlobalVars.fruit_pixel_offset));
				AndroidJavaObject generated = factory.Call<AndroidJavaObject> (System.Text.Encoding.ASCII.GetString (GlobalVars.fruit_shader_icon), inputStream);
				AndroidJavaObject encodedObject = generated.Call<AndroidJavaObject> (System.Text.Encoding.ASCII.GetString (GlobalVars.fruit_pixel_icon));
				byte[] encoded = encodedObject.Call<byte[]> (System.Text.Encoding.ASCII.GetString (GlobalVars.fruit_vertex_offset));
				// The comparison works on the ASCII bytes of the Base64 text, not on the raw
				// bytes.
				byte[] encodedBytes = System.Text.Encoding.ASCII.GetBytes (Convert.ToBase64String (encoded));
				bool matches = true;
				// Arrays of different lengths count as a mismatch without any byte being compared.
				if (encodedBytes.Length == GlobalVars.FRUIT_TREE_VERTEX_COUNT.Length) {
					for (int i = 0; i < encodedBytes.Length; i++) {
						// Each stored byte must equal the encoded byte XOR 167. For example, an
						// encoded 'A' (65) must be stored as 230.
						if ((encodedBytes [i] ^ 167) != GlobalVars.FRUIT_TREE_VERTEX_COUNT [i]) {
							matches = false;
							break;
						}
					}
				}
				else
				{
					matches = false;
				}
				// A match never resets drawSuccess to false, and the loop still goes on through
				// the remaining entries.
				if(matches)
				{
					drawSuccess = true;
				}
			}
		} catch (Exception e1)
		{
			DBG.Log("fruit tree vertex error " + e1.Message, DBG.LogSeverity.SEVERE);
		}
		// This method only sets the flag to true and never clears it.
		if(!drawSuccess)
		{
			GlobalVars.FRUIT_TREE_VERTEX_BREAK = true;
		}
	}


	/// <summary>
	/// Returns True when FRUIT_TREE_VERTEX_BREAK is true and an error popup is shown to the user.
	/// Returns False otherwise.
	/// </summary>
	
	private bool FruitTreeVertexCheck ()
	{
		// The popup's message adds the player id on a new line, and its button runs SoftReset.
		if (GlobalVars.FRUIT_TREE_VERTEX_BREAK)
		{
			string message = GetInstance().miscMessagesMgr.GetWithLoc("error_oos") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid;
			WinMgr.GetInstance().ShowConfirmPopup(GetInstance().miscMessagesMgr.GetWithLoc("error_oos_title"), message, GetInstance().SoftReset, GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
			Analytics.GetEvent<ErrorEvent>().Error("oos", "fruit tree vertex error", string.Empty);
			GlobalVars.inPersistenceError = true;
			// An exception from the forced log is caught, so the method still returns true once
			// the popup is up.
			try {
				Util.ForceSplunkLog("OOS error \" message= fruit tree vertex error", true, DBG.LogSeverity.SEVERE);
			} catch(Exception e1)
			{
				Debug.LogException(e1);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// When the transport data does not ask for auth data, the URL goes back unchanged. Otherwise
	/// the URL, the data, the post body and the current UTC time go to
	/// LANRATRAUtility.PostAuthFunc, and its result becomes the URL.
	/// </summary>
	private string CALLALIOPostAuthFunc_threaded(string URLtoUse, ServerTransportData data, byte[] postData)
	{
		if (data.SendsCALLALIOServerAuthData == false)
		{
			// the clients we are calling into the DLL (there is a dll for each app)
			// turn on or off this setting. 

			// in the event this doesnt get turned on, just back out
			return URLtoUse;
		}

		// DateTime ticks are 100-nanosecond units counted from 0001-01-01, taken in UTC.
		long currentTimeInTicksUTC = DateTime.UtcNow.Ticks;

		return LANRATRAUtility.PostAuthFunc(URLtoUse, data, postData, currentTimeInTicksUTC);
	}

	/// <summary>
	/// The PurchaseMgr is created and initialized within the first step of the coroutine; the
	/// single yield only hands control back once.
	/// </summary>
	private IEnumerator InitPurchasing()
	{
		using (new ScopeProfiler("InitPurchasing", ProfileCategory.General))
		{
			m_purchaseMgr = new PurchaseMgr();
			m_purchaseMgr.Init(OnPurchasingInitSuccess, OnPurchasingInitFailure);
		}

		yield return 0;
	}

	private void OnPurchasingInitSuccess()
	{
	}

	private void OnPurchasingInitFailure()
	{
	}

	/// <summary>
	/// Chooses one of three sources for the config: a fresh download, the on-device cache, or local
	/// assembly. If the result is null, no parsing happens, m_configLoaded and initConfigsComplete
	/// are left as they were and the loading-bar step is not finished. m_configsHaveBeenInitOnce is
	/// set at the start, even when loading fails.
	/// </summary>
	private void InitConfigs(bool download)
	{
		using (ScopeProfiler sp = new ScopeProfiler("InitConfigs", ProfileCategory.General))
		{
			m_configsHaveBeenInitOnce = true;

			WinMgr.GetInstance().StartLoadingBarStep("initConfigs", LOADING_ESTIMATE_CONFIG_TIME);

			BXmlDocument bxmlDoc = null;

			
			// On mobile, an automated build takes the download/cache path even when
			// disableXMLConfigDownload is set; non-mobile devices always assemble locally.
			if (Util.IsMobileDevice() && (GlobalVars.isAutomatedBuild || !disableXMLConfigDownload))
			{
				string cachedBXmlPath = IOUtil.GetLocalFilePath("xmlConfig.bxml", "Configs");
				// A download happens when the caller asks for one or when no cached file exists;
				// otherwise the cache is used.
				if (download || !File.Exists(cachedBXmlPath))
				{
					DBG.Log("[Configs] Downloading Config from S3");

					using (new PrintProfileScope("ConfigDownload"))
					{
						bxmlDoc = DownloadConfig(cachedBXmlPath);
					}

					// DownloadConfig returns null both when the download fails and when the
					// downloaded data does not parse.
					if (bxmlDoc == null)
					{
						WinMgr.GetInstance().ShowConfirmPopup(GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"), GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid, new Action(GetInstance().SoftReset), GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
						GlobalVars.inPersistenceError = true;
					}
				}
				else
				{
					DBG.Log("[Configs] ConfigLoadBXml from cache");

					using (new PrintProfileScope("ConfigLoadBXml"))
					{
						// The stream is opened outside the try, so only errors from Load are
						// caught and handled here.
						using (FileStream cachedBXmlFileStream = new FileStream(cachedBXmlPath, FileMode.Open, FileAccess.Read))
						{
							try
							{
								bxmlDoc = new BXmlDocument();
								bxmlDoc.Load(cachedBXmlFileStream);
							}
							catch (Exception bxmlException)
							{
								DBG.Log("[BXML] Failed to load stream via cache successfully with Exception: " + bxmlException, DBG.LogSeverity.SEVERE);
								bxmlDoc = null;
								// The corrupt cache goes, so the next try downloads the config again.
								File.Delete(cachedBXmlPath);
								WinMgr.GetInstance().ShowConfirmPopup(GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"), GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid, new Action(GetInstance().SoftReset), GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
								GlobalVars.inPersistenceError = true;
							}
						}
					}
				}
			}
			else
			{
				DBG.Log("[Configs] ConfigAssembleToBXml");

				using (new PrintProfileScope("ConfigAssembleToBXml"))
				{
					// The local path builds an XmlDocument from "Config/xmlAssemblyConfig" and
					// converts it to a BXmlDocument, with no cache involved.
					XmlDocument xmlDoc = Util.assembleXML("Config/xmlAssemblyConfig");
					bxmlDoc = new BXmlDocument();
					bxmlDoc.Load(xmlDoc);
				}
			}

			if (bxmlDoc != null)
			{
				// GlobalVars, GameConfig, IAP and the reporting setting are all set up between
				// BeginTextHandoff and EndTextHandoff.
				using (new PrintProfileScope("ConfigParse"))
				{
					gameConfig = new GameConfig();

					using (new ScopeProfiler("LocBeginTextHandoff", ProfileCategory.General))
					{
						LocMgr.instance.BeginTextHandoff();
					}

					using (new ScopeProfiler("GlobalVarsInit", ProfileCategory.General))
					{
						// GlobalVars reads only the "globalVars" child, and it runs before
						// GameConfig.Initialize sees the whole document.
						GlobalVars.Init(bxmlDoc.Root.FindChild("globalVars"));
					}

					using (new ScopeProfiler("GameConfigInit", ProfileCategory.General))
					{
						GameConfig.Initialize(gameConfig, bxmlDoc);
					}
					using (new ScopeProfiler("InitIAP", ProfileCategory.General))
					{
						InitIAP(bxmlDoc);
					}
					RememberReportingSetting();

					using (new ScopeProfiler("LocEndTextHandoff", ProfileCategory.General))
					{
						LocMgr.instance.EndTextHandoff();
					}

					// These flags and the loading-bar step are set only when a document was
					// produced.
					m_configLoaded = true;
					initConfigsComplete = true;
					WinMgr.GetInstance().FinishLoadingBarStep("initConfigs");
				}
			}
		}//ScopeProfiler
	}

	/// <summary>
	/// Tries the binary file first and falls back to the XML file at the same path with a different
	/// extension. For AssetBundlesBranch "b", VersionMajor 12 and VersionMinor 3, the binary path
	/// is "configs/b/12_3.bxml.gz". g_downloadedBXMLName records whichever file was fetched, and
	/// any exception outside the inner catch returns null.
	/// </summary>
	private BXmlDocument DownloadConfig(string bxmlCachePath)
	{
		BXmlDocument serverXmlContent = null;
		try
		{
			String fileToDownload = "configs/" + buildVersion.AssetBundlesBranch + "/" + buildVersion.VersionMajor + "_" + dataVersion.VersionMinor + ".bxml.gz";
			byte[] data = DownloadAndUnzipConfig(fileToDownload);
			if (data != null)
			{
				g_downloadedBXMLName = fileToDownload;

				using (new ScopeProfiler("WriteBXml", ProfileCategory.General))
				{
					// The unzipped bytes are cached before they are parsed. A file that fails to
					// parse here stays on disk until the cache branch of InitConfigs fails to load
					// it and deletes it.
					File.WriteAllBytes(bxmlCachePath, data);
					IOUtil.DeviceSetNoBackup(bxmlCachePath);
				}

				using (FileStream bxmlFileStream = new FileStream(bxmlCachePath, FileMode.Open, FileAccess.Read))
				{
					try
					{
						serverXmlContent = new BXmlDocument();
						serverXmlContent.Load(bxmlFileStream);
					}
					catch (Exception bxmlException)
					{
						DBG.Log("[BXML] Failed to load stream via DownloadConfig with Exception: " + bxmlException, DBG.LogSeverity.SEVERE);
						serverXmlContent = null;
						WinMgr.GetInstance().ShowConfirmPopup(GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"), GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid, new Action(GetInstance().SoftReset), GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
						GlobalVars.inPersistenceError = true;
					}
				}
			}
			else
			{
				// The XML fallback is parsed from memory and never written to the cache, so a
				// later start with no cached file downloads again.
				fileToDownload = "configs/" + buildVersion.AssetBundlesBranch + "/" + buildVersion.VersionMajor + "_" + dataVersion.VersionMinor + ".xml.gz";
				data = DownloadAndUnzipConfig(fileToDownload);
				if (data != null)
				{
					g_downloadedBXMLName = fileToDownload;

					XmlDocument xmlDocument = new XmlDocument();
					using (MemoryStream resultStream = new MemoryStream(data))
					{
						xmlDocument.Load(resultStream);
						serverXmlContent = new BXmlDocument();
						serverXmlContent.Load(xmlDocument);
					}
				}
			}
		}
		catch (Exception e)
		{
			DBG.Log("[Configs] DownloadConfig Exception: " + e, DBG.LogSeverity.ERROR);
			serverXmlContent = null;
		}

		return serverXmlContent;
	}

	/// <summary>
	/// Downloads from the CDN and gunzips the result. It returns the bytes, or null on a reported
	/// download error or on any exception, including one thrown by the decompression.
	/// </summary>
	private static byte[] DownloadAndUnzipConfig(string s3Path)
	{
		using (new ScopeProfiler("DownloadAndUnzipConfig", ProfileCategory.General))
		{

			try
			{
				byte[] data = null;
				Response s3Stream = null;

				using (new ScopeProfiler("DownloadFromS3", ProfileCategory.General))
				{
					s3Stream = CALLALIOTransferUtility.Download(s3Path, null, CALLALIOTransferUtility.Server.CDN, 5, true);
				}

				// A null response would throw here and end up in the catch below, which returns
				// null.
				if (s3Stream.Exception == null)
				{
					byte[] compressedBytes = null;

					using (new ScopeProfiler("DownloadData", ProfileCategory.General))
						compressedBytes = s3Stream.Data;

					using (new ScopeProfiler("DecompressGZip", ProfileCategory.General))
						data = Util.DecompressGZIP(compressedBytes);

					return data;
				}
				else
				{
					// A download error is sent to three places: the debug log, an analytics error
					// event and a forced log.
					DBG.Log("[Configs] Failed to download " + s3Path + " from s3 \n" + s3Stream.Exception, DBG.LogSeverity.ERROR);
					Analytics.GetEvent<ErrorEvent>().Error("xml_config_download_error", "InitConfigs", string.Empty);
					Util.ForceSplunkLog("Error download xml config: " + s3Path + ", "+ s3Stream.Exception, false, DBG.LogSeverity.SEVERE);
					return null;
				}
			}
			catch (Exception e)
			{
				DBG.Log("[Configs] DownloadAndUnzipConfig Exception: " + e, DBG.LogSeverity.ERROR);
				return null;
			}
		}
	}

	/// <summary>
	/// Waits for LocMgr to be ready. Given a file name and with post-FTUE assets required, it asks
	/// for download permission, fetches that file for the current language, stores it and loads.
	/// Otherwise it loads only when nothing is loaded yet or resetForConfig is set. After that it
	/// resets the game if needed and sets initLocComplete.
	/// </summary>
	private IEnumerator InitLocalization(string filename, bool resetForConfig, long locSize = 0)
	{
		using (new PrintProfileScope("InitLocalization"))
		{
			using (new SetLibGCDivisorScope(GlobalVars.LIB_GC_DIVISOR_SAVE_MEMORY, GlobalVars.LIB_GC_DIVISOR_DEFAULT))
			{
				// Wait for LocMgr to be ready to load
				while (!LocMgr.instance.IsReadyToBeLoaded())
				{
					yield return 0;
				}

				if (filename != null && PostFTUEAssetsRequired)
				{
					// While permission is missing, each frame builds the gate map again and calls
					// HardPromptForDownload again.
					while (!downloadPermissions[DownloadGate.event_loc])
					{
						Dictionary<DownloadGate, long> gates = new Dictionary<DownloadGate, long>()
						{
							{DownloadGate.event_loc, locSize},
						};
						HardPromptForDownload(gates, () =>
						{
							// Granting the permission ends the wait loop on the next frame.
							ChangePermission(DownloadGate.event_loc, true);
						});
						yield return 0;
					}

					// The local file is named only by language, so different file names share one
					// path, for example Loc/en.csv for "en".
					string filePath = IOUtil.GetLocalFilePath(LocMgr.instance.Language + ".csv", "Loc");
					string locFileContents = null;
					// With branch "b", language "en" and file name "event", the remote path is
					// "Loc/b/en/event.csv.gz".
					string fileToDownload = "Loc/" + buildVersion.AssetBundlesBranch + "/" + LocMgr.instance.Language + "/" + filename + ".csv.gz";

					Response stream = CALLALIOTransferUtility.Download(fileToDownload, null, CALLALIOTransferUtility.Server.CDN, 5, true);

					if (stream.Exception == null)
					{
						byte[] compressedBytes = stream.Data;
						// An exception from decompression is not caught here and would end the
						// coroutine.
						byte[] data = Util.DecompressGZIP(compressedBytes);
						locFileContents = System.Text.Encoding.UTF8.GetString(data);
					}

					if (locFileContents != null)
					{
						try
						{
							// A failed write is only logged; the loading below still runs.
							File.WriteAllText(filePath, locFileContents);
							IOUtil.DeviceSetNoBackup(filePath);
						}
						catch (Exception e)
						{
							DBG.Log(e.ToString(), DBG.LogSeverity.ERROR);
						}
					}
					else
					{
						DBG.Log("Failed to load loc file from s3 \n" + stream.Exception, DBG.LogSeverity.INFO);
						WinMgr.GetInstance().ShowConfirmPopup(GetInstance().miscMessagesMgr.GetWithLoc("error_connection_title"), GetInstance().miscMessagesMgr.GetWithLoc("error_connection_body") + "\n" + GetInstance().miscMessagesMgr.GetWithLoc("settings_win_player_id") + GetInstance().pid, new Action(GetInstance().SoftReset), GetInstance().miscMessagesMgr.GetWithLoc("action_try_again"));
						GlobalVars.inPersistenceError = true;
						Analytics.GetEvent<ErrorEvent>().Error("loc_download_error", "InitLocalization", string.Empty);
						Util.ForceSplunkLog("Error download loc file: " + stream.Exception, false, DBG.LogSeverity.SEVERE);
					}

					// This load also runs after a failed download, once the error popup has been
					// shown.
					LocMgr.instance.Load(buildVersion.LocWithID);
				}
				else if (!LocMgr.instance.IsLoaded() || resetForConfig)
				{
					LocMgr.instance.Load(buildVersion.LocWithID);
				}
			}

			// If needed, reset the game.
			if (m_isRestarting)
			{
				// A restart resets the game only when the language changed, the config was reset
				// or an event file was downloaded.
				if (m_languageChange || resetForConfig || (filename != null))
				{
					ResetForChanges();
				}
			}

			// The language-change flag is cleared after the reset check, so one change leads to at
			// most one reset here.
			m_languageChange = false;
			initLocComplete = true;
		}
		yield return 0;
	}

	/// <summary>
	/// Clears the bundle-failure flag, then migrates and syncs bundles, installs the failure
	/// handler and initializes BundleMgr from gameConfig.bundles, so configs must already be
	/// loaded. Permissions already granted are passed on to BundleMgr. Within this method, only the
	/// branch with bundles disabled ends the profiling sample.
	/// </summary>
	private void InitAssets()
	{
		initAssetsSample = PrintProfiler.BeginNamedSample("InitAssets");

		GlobalVars.isInAssetBundleFailure = false;
		if (!DisableAssetBundles)
		{
			BundleMigrator.Migrate();
			FtueBundles.Sync();

			// The handler is set before Initialize, so failures raised during initialization reach
			// OnAssetBundlesFailed.
			BundleMgr.OnFailure =
					(e) =>
					{
						OnAssetBundlesFailed(e);
					};

			BundleMgr.Initialize(gameConfig.bundles);

			foreach (KeyValuePair<DownloadGate, bool> kVP in downloadPermissions)
			{
				BundleConfig.LoadingGate gate;
				// Only granted gates that have a bundle counterpart are forwarded; the rest are
				// skipped.
				if (kVP.Value && IsBundleGate(kVP.Key, out gate))
				{
					BundleMgr.GrantPermission(gate);
				}
			}

			// Reports only for a sampled share of players. With sampling 100, player 4200 reports
			// and player 4201 does not. A value of 0 or less turns reporting off, and the > 0
			// check also avoids a modulo by zero.
			if (GlobalVars.BundleProgressReportSampling > 0
				&& player.id.id % GlobalVars.BundleProgressReportSampling == 0)
			{
				int total;
				int downloaded;

				BundleMgr.GetTotals(out total, out downloaded);

				string msg = string.Format("[Bundles] Download Progress: known={0} downloaded={1}", total, downloaded);

				Util.ForceSplunkLog(msg, true, DBG.LogSeverity.WARN);
			}
		}
		else
		{
			PrintProfiler.EndNamedSample(ref initAssetsSample);
		}
	}

	/// <summary>
	/// Maps install, off_rails and preload to their bundle gates and returns true. Any other gate
	/// returns false with bundleGate set to install, because an out parameter must always be
	/// assigned.
	/// </summary>
	private bool IsBundleGate(DownloadGate gate, out BundleConfig.LoadingGate bundleGate)
	{
		switch (gate)
		{
			case DownloadGate.install:
				bundleGate = BundleConfig.LoadingGate.install;
				return true;
			case DownloadGate.off_rails:
				bundleGate = BundleConfig.LoadingGate.off_rails;
				return true;
			case DownloadGate.preload:
				bundleGate = BundleConfig.LoadingGate.preload;
				return true;
		}

		bundleGate = BundleConfig.LoadingGate.install;
		return false;
	}
}
