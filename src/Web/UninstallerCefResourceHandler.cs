/*
 * Serves custom-scheme requests from files under the uninstaller's version folder; requests in any
 * other scheme get true with no stream. ProcessRequest stores the URL and sets a baseline MIME
 * type. handleFileResourceUrl then maps host and path to a file, adjusts image MIME types, opens
 * m_ResponseStream and resumes CEF through callback.Continue. Two further helpers fill
 * m_ResponseStream the same way.
 */
using Microsoft.Win32;
using Ixnevia.Cef.Browser.Handlers;
using IxneVia.Client;
using IxneVia.Client.CommonUtils;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xilium.CefGlue;
using Uri = System.Uri;

namespace RenraRen.Web
{
    internal class UninstallerCefResourceHandler : CefResourceHandlerBase
    {
        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursorFromFile(string fileName);

        protected override bool DisableCaching()
        {
            return true;
        }

        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            m_Url = request.Url;
            Uri uri = new Uri(m_Url);
            // The scheme comparison ignores case.
            if (uri.Scheme.Equals("ixnevia-extension", StringComparison.OrdinalIgnoreCase))
            {
                base.SetMimeType(request);
                return handleFileResourceUrl(request, uri, callback);
            }

            return true;
        }

        private bool handleFileResourceUrl(CefRequest request, Uri uri, CefCallback callback)
        {
            string path = null;
            string relativePath = uri.LocalPath.Substring(1).Replace('/', Path.DirectorySeparatorChar);
            try
            {
                path = Path.Combine(UninstallerManager.Instance.UnInstallerVersionPath, uri.Host + Path.DirectorySeparatorChar + relativePath);
            }
            catch (Exception ex)
            {
                s_Logger.LogError($"Error while trying to handle UninstallMenu file resource url for url: {uri}. {ex}");
                s_Logger.LogError("handleFileResourceUrl - IN EXCEPTION - path1: " + UninstallerManager.Instance.UnInstallerVersionPath);
                s_Logger.LogError("handleFileResourceUrl - IN EXCEPTION - path2 a: " + uri.Host);
                s_Logger.LogError("handleFileResourceUrl - IN EXCEPTION - path2 b: " + relativePath);
                return false;
            }

            if (File.Exists(path))
            {
                // Only image requests override the MIME type: .svg gives image/svg+xml and any
                // other extension gives image/<ext>, such as image/png; the match is
                // case-sensitive.
                if (request.ResourceType == CefResourceType.Image)
                {
                    string extension = Path.GetExtension(path);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        extension = extension.Substring(1);
                        m_MimeType = extension == "svg" ? "image/svg+xml" : "image/" + extension;
                    }
                }

                try
                {
                    m_ResponseStream = File.OpenRead(path);
                }
                catch (Exception ex)
                {
                    s_Logger.LogError("Couldn't create file stream for file " + path + ": ", ex);
                    return false;
                }

                // CEF is resumed only after the stream opens; a false result leaves the callback
                // untouched.
                callback.Continue();
                return true;
            }

            return false;
        }

        private bool handleGameResourceUrl(Uri uri, CefCallback callback)
        {
            try
            {
                if (uri.Segments.Length >= 3)
                {
                    string gameId = uri.Segments[1].Remove(uri.Segments[1].Length - 1);
                    string iconPath = Path.Combine(Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "DockIconsCache"), "DockIcon_" + gameId + "_64_Over.png");
                    // Falls back from the 64-pixel PNG to the BMP name; either file is served as
                    // image/png.
                    if (!File.Exists(iconPath))
                    {
                        iconPath = Path.Combine(Path.Combine(HelperCommonConfiguration.IxneviaAppDataFolder, "DockIconsCache"), "DockIcon_" + gameId + "_Over.bmp");
                    }

                    if (File.Exists(iconPath))
                    {
                        m_MimeType = "image/png";
                        m_ResponseStream = File.OpenRead(iconPath);
                        callback.Continue();
                        return true;
                    }

                    // With no icon file, the request still succeeds but has no response stream.
                    m_MimeType = "image/png";
                    callback.Continue();
                    return true;
                }
            }
            catch (Exception ex)
            {
                s_Logger.LogError("Failed to handle resource {0}: {1}", uri, ex);
            }

            return false;
        }

        private bool LoadFileToBuffer(string i_AppIconPathOnDisk)
        {
            // Returns false for a null, empty or missing path, or when opening fails.
            if (string.IsNullOrEmpty(i_AppIconPathOnDisk) || !File.Exists(i_AppIconPathOnDisk))
            {
                return false;
            }

            try
            {
                m_ResponseStream = File.OpenRead(i_AppIconPathOnDisk);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
