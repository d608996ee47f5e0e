/*
 * Manages the audio library's lifecycle as a singleton: plugin libraries, output volume and open
 * channels. The constructor registers four plugins, builds an extension list that assumes all of
 * them, and reads the saved volume. Init loads the plugins and starts the library. It then applies
 * the volume and rebuilds the extension list from only the plugins that loaded. Exit disposes
 * channels, then frees plugins, then the library, and clears the flag so Init can run again.
 */
using System;
using System.Collections.Generic;
using NntpApp.nntp;

namespace NntpApp.util.bass
{
    public sealed class BassController
    {
        public static readonly BassController Instance = new BassController();

        private bool isInitialized = false;

        private List<BassPluginConfig> plugins = new List<BassPluginConfig>();

        /// <summary>
        /// Rebuilt by the constructor and by Init; callers receive this array itself.
        /// </summary>
        private string[] supportedExtensions;

        /// <summary>
        /// Percent-style value, kept so unchanged values are skipped and Init can apply it.
        /// </summary>
        private int volume;

        private List<BassChannel> channels = new List<BassChannel>();

        private BassController()
        {
            plugins.Add(new BassPluginConfig("bass_flac.dll", "flac"));
            plugins.Add(new BassPluginConfig("bass_wma.dll", "wma"));
            plugins.Add(new BassPluginConfig("bass_aac.dll", "m4a/m4b/m4p/m4v/m4r/3gp/mp4/aac"));
            plugins.Add(new BassPluginConfig("bass_ape.dll", "ape"));
            // false means every registered plugin's extensions are listed before any load has been
            // attempted.
            this.InitSupportedExtensions(false);
            this.volume = AppConfig.Instance.GetAudioPlayerVolume();
        }
        
        public void Init()
        {
            lock (this)
            {
                if (!isInitialized)
                {
                    // Order: plugins loaded, library started, volume applied, then extensions
                    // narrowed to loaded plugins.
                    this.LoadPlugins();
                    Bass.Init();
                    this.SetBassVolume();
                    this.InitSupportedExtensions(true);
                    isInitialized = true;
                }
            }
        }

        public bool IsInitialized
        {
            get { lock (this) { return isInitialized; } }
        }

        public void SetVolume(int volume)
        {
            if (volume != this.volume)
            {
                this.volume = volume;
                // Before Init the value is only stored and persisted; Init applies it.
                if (isInitialized)
                {
                    this.SetBassVolume();
                }
                AppConfig.Instance.SetAudioPlayerVolume(volume);
            }
        }

        public int GetVolume()
        {
            return this.volume;
        }

        private void SetBassVolume()
        {
            try
            {
                // Scales to a fraction, e.g. 75 becomes 0.75; any failure is ignored so a volume
                // change never throws.
                Bass.SetVolume(this.volume * 0.01f);
            }
            catch
            {
            }
        }

        private void InitSupportedExtensions(bool loadedPlugins)
        {
            List<string> exList = new List<string>();
            exList.AddRange(new string[] { "wav", "aiff", "mp3", "mp2", "mp1", "ogg", "oga", "mod" });
            
            foreach (BassPluginConfig pl in plugins)
            {
                // After loading, a plugin whose Plugin is null contributes nothing; duplicate
                // extensions are added once.
                if (!loadedPlugins || pl.Plugin != null)
                {
                    foreach (string s in pl.Extensions)
                    {
                        if (!exList.Contains(s))
                        {
                            exList.Add(s);
                        }
                    }
                }
            }

            this.supportedExtensions = exList.ToArray();
        }

        public string[] SupportedExtensions()
        {
            return this.supportedExtensions;
        }

        private void LoadPlugins()
        {
            lock (this)
            {
                try
                {
                    foreach (BassPluginConfig pl in plugins)
                    {
                        if (pl.Plugin == null)
                        {
                            // Only plugins not yet loaded are tried; an exception ends this pass
                            // for the remaining plugins and is logged.
                            pl.Plugin = Bass.TryPluginLoad(pl.File);
                        }
                    }
                }
                catch (Exception x)
                {
                    AppLog.Log(x);
                }
            }
        }

        private class BassPluginConfig
        {
            public string File;
            public string[] Extensions;
            public BassPlugin Plugin;

            public BassPluginConfig(string file, string extList)
            {
                this.File = file;
                // A list such as "m4a/m4b/m4p/m4v/m4r/3gp/mp4/aac" yields eight extensions.
                this.Extensions = extList.Split('/');
            }
        }

        public void AddChannel(BassChannel channel)
        {
            lock (this)
            {
                if (channel != null)
                {
                    // Registered so Exit can dispose it; null channels are ignored.
                    this.channels.Add(channel);
                }
            }
        }

        public void RemoveChannel(BassChannel channel)
        {
            lock (this)
            {
                if (channel != null)
                {
                    this.channels.Remove(channel);
                }
            }
        }

        public void Exit()
        {
            lock (this)
            {
                if (this.isInitialized)
                {
                    // The flag is cleared first, and each freeing step logs its own errors, so
                    // Exit finishes even if one step fails.
                    this.isInitialized = false;
                    this.FreeChannels();
                    this.FreePlugins();
                    try
                    {
                        Bass.Free();
                    }
                    catch (Exception x)
                    {
                        AppLog.Log(x);
                    }
                }
            }
        }

        private void FreeChannels()
        {
            foreach (BassChannel ch in channels)
            {
                try
                {
                    // Each channel is caught separately so one failing Dispose does not stop the
                    // others.
                    ch.Dispose();
                }
                catch (Exception x)
                {
                    AppLog.Log(x);
                }
            }
            channels.Clear();
        }

        private void FreePlugins()
        {
            foreach (BassPluginConfig pc in plugins)
            {
                try
                {
                    if (pc.Plugin != null)
                    {
                        Bass.PluginFree(pc.Plugin);
                    }
                }
                catch (Exception x)
                {
                    AppLog.Log(x);
                }
                // Cleared even when freeing threw, so a later Init tries to load the plugin again.
                pc.Plugin = null;
            }
        }
    }
}
