/*
 * Gathers all project settings in one object: the probe range, the executable's directory and one
 * sub-object per settings area, each created in the constructor. Reset returns the sub-objects to
 * their defaults but leaves the probe fields and execDir as they are.
 */
using System;
using System.Diagnostics;

using LogStormStudio.Decoders.Wnd;

namespace LogStormStudio.Ctrl.Configuration
{
    public class ConfigStore
    {
        public uint firstProbe;
        public uint lastProbe;
        public uint nrOfProbes = 20;

        public string execDir = "";

        public Logging logging;
        public Trigger trigger;
        public GroupList groupList;

        public DebugModes debugModes;

		public DefinedDecodersList definedDecodersList;

        public GtkWaveConfig gtkWaveConfig;

        public ConfigStore()
        {
            // firstProbe is still 0 here, so lastProbe = 20 - 1 = 19, the last index of 20
            // zero-based probes.
            this.lastProbe = this.nrOfProbes - ((this.firstProbe == 0) ? (uint)1 : (uint)0);
            execDir = Process.GetCurrentProcess().MainModule.FileName;
            execDir = execDir.Substring(0, execDir.LastIndexOf("\\"));

            this.logging = new Logging();
            this.trigger = new Trigger();
            this.groupList = new GroupList();
            this.debugModes = new DebugModes();
			this.definedDecodersList = new DefinedDecodersList();
            this.gtkWaveConfig = new GtkWaveConfig();
		}

        public void Reset()
        {
            this.logging.Reset();
            this.trigger.Reset();
            this.groupList.Reset();
			this.definedDecodersList.Clear();
			this.debugModes.Reset();
			this.gtkWaveConfig.Reset();
        }
    }
}
