/*
 * Plays a warning sound when a status field on the active node, or a network's online state,
 * changes and the matching setting is on. The constructor subscribes to every network present at
 * that moment. It looks up five fields on the node that is active at that moment, and a later
 * change of active node needs a new instance. Each handler reads the field's current value instead
 * of the event data and then calls ResetAndPlay, which the dialog previews also use. Dispose
 * removes every handler and disposes the six static players, which all instances and the previews
 * share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Media;
using System.Threading;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Properties;
using Syraren.Applications.ClearView.ViewModel.Settings;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.ClearView.ViewModel.Sounds
{
    /// <summary>
    /// Container and manager for event sounds.
    /// </summary>
    public class SoundEvents : IRebindToActiveNode, IDisposable
    {
        /// <summary>
        /// Static players, each built from a resource; ResetAndPlay rewinds each player's Stream,
        /// so every player must be stream-backed.
        /// </summary>
        public static readonly SoundPlayer TrqLimSound = new SoundPlayer(Resources.frcLimit);
		public static readonly SoundPlayer VoltLimSound = new SoundPlayer(Resources.voltLimit);
		public static readonly SoundPlayer LimSwitchSound = new SoundPlayer(Resources.limitSwitch);
		public static readonly SoundPlayer ShutdownSound = new SoundPlayer(Resources.shutdown);
		public static readonly SoundPlayer OnlineSound = new SoundPlayer(Resources.online);
		public static readonly SoundPlayer OfflineSound = new SoundPlayer(Resources.offline);

        /// <summary>
        /// Global mute checked inside ResetAndPlay, so it silences both event sounds and dialog
        /// previews.
        /// </summary>
        public static bool Disabled { get; set; } = false;

        /// <summary>
        /// Captured once here, so the handlers keep reading this object even if the settings later
        /// hold a different SoundSettings instance.
        /// </summary>
        private readonly SoundSettings m_soundSettings;

        private readonly INetworkTree m_networkTree;
        private readonly IParamField m_trqSat;
		private readonly IParamField m_busVoltSat;
		private readonly IParamField m_posLimit;
		private readonly IParamField m_negLimit;
		private readonly IParamField m_shutdown;

		private bool m_disposed;

        public SoundEvents()
            : this(ClearView.Instance.NetworkTree, ClearView.Instance.Settings)
        {
        }

        /// <summary>
        /// For testing only.
        /// </summary>
        internal SoundEvents(INetworkTree networkTree, PersistentAppSettings settings)
        {
            m_soundSettings = settings.SoundSettings;

            m_networkTree = networkTree;
            // Only networks that exist now are subscribed; networks added later produce no
            // online/offline sound.
            foreach (INetwork network in networkTree.Networks)
            {
                network.PropertyChanged.AddHandler(Network_PropertyChanged);
            }

            // With no active node, no field is looked up, so only network sounds can play; the
            // handlers and Dispose null-check every field.
            INode node = networkTree.ActiveNode;
            if (node != null)
            {
                if (node.TryGetField(ParameterKeys.WarnRtRegister, "TrqSat", out m_trqSat))
                {
                    m_trqSat.ValueChanged.AddHandler(TrqSat_ValueChanged);
                }
                if (node.TryGetField(ParameterKeys.WarnRtRegister, "BusVoltSat", out m_busVoltSat))
                {
                    m_busVoltSat.ValueChanged.AddHandler(BusVoltSat_ValueChanged);
                }
                if (node.TryGetField(ParameterKeys.Status1Rt, "InPosLimit", out m_posLimit))
                {
                    m_posLimit.ValueChanged.AddHandler(PosLimit_ValueChanged);
                }
                if (node.TryGetField(ParameterKeys.Status1Rt, "InNegLimit", out m_negLimit))
                {
                    m_negLimit.ValueChanged.AddHandler(NegLimit_ValueChanged);
                }
                if (node.TryGetField(ParameterKeys.Status1Rt, "ShutdownState", out m_shutdown))
                {
                    m_shutdown.ValueChanged.AddHandler(Shutdown_ValueChanged);
                }
            }
        }

        #region IRebindToActiveNode

        public IReadOnlyCollection<cliNodeIds> AllowedNodes => NodeAllowLists.AllNodes;

        #endregion

        /// <summary>
        /// Plays on any change that leaves the value nonzero. For example, 0→1 plays, 1→2 plays
        /// again, and 1→0 stays silent.
        /// </summary>
        private void TrqSat_ValueChanged(object sender, EventArgs args)
        {
            if (m_trqSat != null && m_trqSat.Value != 0 && m_soundSettings.TorqueLimitSoundEnabled)
            {
                ResetAndPlay(TrqLimSound);
            }
        }

        private void BusVoltSat_ValueChanged(object sender, EventArgs args)
        {
            if (m_busVoltSat != null && m_busVoltSat.Value != 0 && m_soundSettings.VoltLimitSoundEnabled)
            {
                ResetAndPlay(VoltLimSound);
            }
        }

        private void PosLimit_ValueChanged(object sender, EventArgs args)
        {
            if (m_posLimit != null && m_posLimit.Value != 0 && m_soundSettings.LimitSwitchSoundEnabled)
            {
                ResetAndPlay(LimSwitchSound);
            }
        }

        /// <summary>
        /// Both the positive and negative limit share one sound and one setting.
        /// </summary>
        private void NegLimit_ValueChanged(object sender, EventArgs args)
        {
            if (m_negLimit != null && m_negLimit.Value != 0 && m_soundSettings.LimitSwitchSoundEnabled)
            {
                ResetAndPlay(LimSwitchSound);
            }
        }

        private void Shutdown_ValueChanged(object sender, EventArgs args)
        {
            // Plays only when the value is exactly 3; every other value, including other nonzero
            // ones, stays silent.
            if (m_shutdown != null && m_shutdown.Value == (uint)cliMotorStatusOperationShutdownState.Fault && m_soundSettings.ShutdownSoundEnabled)
            {
                ResetAndPlay(ShutdownSound);
            }
        }

        /// <summary>
        /// Ignores every property except Online. It then picks the online or offline clip from the
        /// network's new state.
        /// </summary>
        private void Network_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(INetwork.Online))
            {
                if (sender is INetwork network)
                {
                    if (m_soundSettings.OnlineOfflineSoundEnabled)
                    {
                        ResetAndPlay(network.Online ? OnlineSound : OfflineSound);
                    }
                }
            }
        }

        /// <summary>
        /// Monitor.TryEnter does not block: if another thread holds this player's lock, the request
        /// is dropped instead of queued. Play is asynchronous, so the lock is held only long enough
        /// to rewind and start the clip.
        /// </summary>
        public static void ResetAndPlay(SoundPlayer p)
        {
            if (!Disabled && Monitor.TryEnter(p))
            {
                p.Stream.Position = 0;  // Allows to recognize same sound'
                p.Play();               // Do not use PlayLooping or PlaySync
                Monitor.Exit(p);
            }
        }

        #region IDispose implementation per Microsoft pattern

        /// <summary>
        /// Handlers are removed only when disposing is true. Otherwise the method just sets the
        /// flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    m_trqSat?.ValueChanged.RemoveHandler(TrqSat_ValueChanged);
                    m_busVoltSat?.ValueChanged.RemoveHandler(BusVoltSat_ValueChanged);
                    m_posLimit?.ValueChanged.RemoveHandler(PosLimit_ValueChanged);
                    m_negLimit?.ValueChanged.RemoveHandler(NegLimit_ValueChanged);
                    m_shutdown?.ValueChanged.RemoveHandler(Shutdown_ValueChanged);
                    foreach (INetwork network in m_networkTree.Networks)
                    {
                        network.PropertyChanged.RemoveHandler(Network_PropertyChanged);
                    }

                    // The players are static, so disposing any one instance disposes them for
                    // every other instance and for the dialog previews.
                    TrqLimSound.Dispose();
					VoltLimSound.Dispose();
					LimSwitchSound.Dispose();
					ShutdownSound.Dispose();
					OnlineSound.Dispose();
					OfflineSound.Dispose();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
