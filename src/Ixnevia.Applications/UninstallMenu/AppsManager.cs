/*
 * Collects the extensions and games known to this installation for the uninstaller. initSetting
 * fills one shared m_Extensions list from two sources: built-in app folders beside the executing
 * assembly, and extension manifest paths recorded in UninstallInfo. It then loads the managed game
 * list. Each loading step logs and absorbs its own failures, so a missing source leaves the list
 * shorter without stopping the rest. The query methods read these lists, and
 * RemoveAllUrlSchemeProtocols uses the extension list at exit to unregister URL protocols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.AppDescriptions.Models;
using IxneVia.Client.CommonUtils.Logging;
using RenraRen.Control;
using UninstallerService;
using IxneVia.BL.Interfaces.DataStructures;
using System.IO;
using System.Reflection;
using Ixnevia.Extensions;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.BL;
using IxneVia.BL.Interfaces.SharedClasses;
using IxneVia.BL.Interfaces.Service.Store;


namespace RenraRen
{
    class AppsManager
    {
        private static AppsManager s_Instance;
        
        /// <summary>
        /// Only initDictionary assigns it.
        /// </summary>
        private Dictionary<string, LocalAppData> m_MyApps;
        private GamesManager m_GamesManager;
        private BOCDictionary<GameInfo> m_GameList;

        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        /// <summary>
        /// Starts empty and is only appended to, so entries from each initSetting call are added to
        /// those already present.
        /// </summary>
        List<ExtensionData> m_Extensions = new List<ExtensionData>();

        private AppsManager() {}

        public static AppsManager Instance
        {
            get
            {
                if (s_Instance == null)
                    s_Instance = new AppsManager();

                return s_Instance;
            }
        }

        public GamesManager GamesManager
        {
            get
            {
                return m_GamesManager;
            }
        }

        internal void initDictionary()
        {
            // Each call replaces the dictionary, leaving only the default skin app, keyed by its
            // UID.
            m_MyApps = new Dictionary<string, LocalAppData>();

            m_MyApps.Add(OwDefaultSkinAppData.DefaultSkinApp.UID, OwDefaultSkinAppData.DefaultSkinApp);
        }

        /// <summary>
        /// The order is built-in apps, manifest extensions, then games; each inner method catches
        /// its own exceptions, so this outer catch only sees failures outside them.
        /// </summary>
        internal void initSetting()
        {
            try
            {
                LoadBuiltInApps();

                InitExtensionData();

                InitGameList();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Error loading extensions setting file", ex);
            }
        }
        
        private void LoadBuiltInApps()
        {
            try
            {
                var uninstallInfo = UninstallInfo.SafeGet();
                if (uninstallInfo == null)
                {
                    s_Logger.LogError("Could not load built in apps - uninstall info missing");
                    return;
                }

                var installedPackages = new HashSet<string>(uninstallInfo.InstalledPackages);

                var currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Built-in apps are expected as subfolders of Resources\builtin_extensions next to
                // the executing assembly; if that folder is missing, GetDirectories throws and the
                // outer catch logs it.
                var builtInAppsFolder = Path.Combine(currentFolder, "Resources\\builtin_extensions");

                foreach (var builtInAppFolder in Directory.GetDirectories(builtInAppsFolder))
                {
                    try
                    {
                        var folderName = new DirectoryInfo(builtInAppFolder).Name;
                        // The folder name serves as the extension id; a folder without a readable
                        // manifest gives null and is skipped.
                        var builtinApp = BuiltInAppDummy.LoadBuiltInApp(builtInAppFolder, folderName);
                        if (builtinApp == null)
                        {
                            continue;
                        }

                        var ext = CreateBuiltInExtension(builtinApp);
                        // Only built-in apps whose metadata name appears among the installed
                        // packages are kept; they are marked installed and enabled, and their icon
                        // path is built from their folder and icon file name.
                        if (installedPackages.Contains(ext.Metadata.Name))
                        {
                            ext.InstallState = IxneVia.BL.Interfaces.Enums.eInstallState.Installed;
                            ext.IsEnabled = true;
                            ext.PathOnDisk = builtinApp.PathOnDisk;
                            ext.Metadata.IconPath = new Pair<string, string>() { A = builtinApp.PathOnDisk, B = builtinApp.IconFileName };
                            m_Extensions.Add(ext);
                        }
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogErrorEx($"Error loading built-in app: {builtInAppFolder}", ex);
                    }
                }

            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Error loading built in apps", ex);
            }
        }

        internal void RemoveAllUrlSchemeProtocols()
        {
            try
            {
                if (m_Extensions == null)
                    return;

                s_Logger.LogInfo("remove all url scheme protocols");

                // Each extension is handled in its own try block and every exception there is
                // discarded, so one failure does not stop the rest.
                m_Extensions.ForEach(ext =>
                {
                    try
                    {
                        // Entries whose Data is not WebAppSettings, or that declare no URL
                        // protocol, are skipped.
                        if (!(ext?.Data is WebAppSettings setting) || setting.UrlProtocol == null)
                            return;

                        Ixnevia.Extensions.URLProtocolRegistration.UnRegisterExtension(
                            new Ixnevia.Extensions.URLProtocolRegistration.ProtocolInfo()
                            {
                                UID = ext.UID,
                                Name = ext.DisplayName,
                                Schemes = setting.UrlProtocol.GetAll()
                            },
                            estimateExistance: true);
                    }
                    catch
                    {
                    }
                });

            }
            catch
            {
            }
        }

        private void InitGameList()
        {
            try
            {
                // Assigned before GamesManager is constructed, so the value is already set when
                // the managed list is built.
                LoginSession.CurrentVersion = "9.9.9.9";
                m_GamesManager = new GamesManager();
                // If any step here fails, m_GameList stays null and GetGameInfo returns null.
                m_GameList = m_GamesManager.GetMangedGamesList();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("error loading gamelist", ex);
            }
        }

        private void InitExtensionData()
        {
            try
            {
                var uninstallInfo = UninstallInfo.SafeGet();
                if (uninstallInfo == null)
                {
                    s_Logger.LogError("Could not load extension data - uninstall info missing");
                    return;
                }

                var extManifestPaths = uninstallInfo.InstalledExtensionsManifestPaths;
                if (extManifestPaths == null)
                    return;

                foreach (var extPath in extManifestPaths)
                {
                    try
                    {
                        // The version folders of each manifest path are ordered and the first is
                        // used as the extension's folder; an empty result throws inside the
                        // per-entry try, and that path is skipped.
                        var orderedVersionFolders = IxneVia.Client.CommonUtils.SharedFramework.VersionUtil.GetOrderedVersionsFolders(extPath, true);
                        var ext = IxneVia.Client.BL.ODKv2.Managers.DataManager.ExtensionDataManager.PrepareExtensionDataFromPath(orderedVersionFolders[0]);
                        if (ext != null)
                        {
                            // The enabled state depends on a package entry named "Extension_" plus
                            // the UID, so UID abc needs "Extension_abc"; built-in apps are matched
                            // by metadata name instead.
                            if (uninstallInfo.InstalledPackages.Contains("Extension_" + ext.UID))
                                ext.IsEnabled = true;

                            ext.PathOnDisk = orderedVersionFolders[0];
                            m_Extensions.Add(ext);
                        }
                    }
                    catch (Exception ex)
                    {
                        s_Logger.LogErrorEx("Error adding extension manifest data", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Error loading extension data", ex);
            }
        }

        public GameInfo GetGameInfo(int id)
        {
            if (m_GameList == null)
                return null;

            // Returns the first game with the given native id, or null when none matches.
            return m_GameList.FirstOrDefault(info => info.NativeID == id);
        }

        public ExtensionData[] GetExtensions()
        {
            // Returns a copy, so callers cannot change the shared list through it.
            return m_Extensions?.ToArray();
        }

        public bool IsExtensionInstalled(string uid)
        {
            if (m_Extensions == null)
                return false;

            // With duplicate UIDs the first entry decides; an unknown UID gives false.
            var ext = m_Extensions.FirstOrDefault(e => e.UID == uid);
            if (ext == null)
                return false;

            return ext.IsInstalled;
        }

        public bool IsSelfUninstallExtensionInstalled()
        {
            // True when any installed extension has a UID that Extensions.IsSelfUninstallOnly
            // accepts; false for an empty or null list.
            return m_Extensions?.Any(ext => ext.IsInstalled && Extensions.IsSelfUninstallOnly(ext.UID)) ?? false;
        }

        private static ExtensionData CreateBuiltInExtension(IxneVia.Client.BL.ODKv2.BuiltInApps.IBuiltInAppData data)
        {
            var ext = new ExtensionData() { Type = Ixnevia.Extensions.ExtensionType.GameApp };

            ext.Metadata = new ExtensionMetadata()
            {
                Author = data.Author,
                Name = data.Name,
                DockButtonTitle = data.Title,
                MinimumIxneviaVersion = data.MinimumIxneviaVersion,
                MinimumGepVersion = data.MinimumGepVersion,
                Version = data.Version,
                Description = data.Description,
                Icon = data.Icon,
                StoreIconPath = data.StoreIconPath,
                AccessName = data.AccessName,
                LauncherIcon = data.LauncherIcon,
                WindowIconPath = data.WindowIcon
            };

            // FillAdditionalExtensionDataSettings reads BasicMetadata, so these assignments must
            // come before it.
            ext.BasicMetadata = ext.Metadata;
            ext.Data = data;

            ext.HideFromStore = data.HideFromStore;
            ext.DisableAddToUninstaller = data.DisableAddToUninstaller;

            FillAdditionalExtensionDataSettings(ext);

            return ext;
        }

        private static void FillAdditionalExtensionDataSettings(ExtensionData ext)
        {
            // The UID is derived from author and name alone, so two apps with the same author and
            // name get the same UID.
            ext.UID = IxneVia.Client.CommonUtils.SharedFramework.Utils.CalculatePackageId(ext.BasicMetadata.Author, ext.BasicMetadata.Name);
        }
    }

}
