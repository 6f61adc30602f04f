/*
 * Plays short audio cues when watched motor fields change or a network goes online or offline. The
 * constructor subscribes to every network in the tree and, if a node is active, looks up five
 * fields on it and subscribes to each one found. Each handler checks the field value and its flag
 * in SoundSettings before calling ResetAndPlay. The six players are static, so every instance
 * shares them, and the static Disabled flag silences them all. Dispose removes the handlers and
 * disposes the shared players.
 */
using System;
using System.ComponentModel;
using System.Media;
using System.Threading;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Networks;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.ViewModel.Settings;
using ParameterKeys = sFndCLIWrapper.ParameterKeys;

namespace Syraren.Applications.ClearView.ViewModel.Sounds
{
	public class SoundEvents : IRebindToActiveNode, IDisposable
	{


		/// <summary>
		/// Each player wraps an embedded resource stream, which ResetAndPlay rewinds before each
		/// play.
		/// </summary>
		public static readonly SoundPlayer TrqLimSound = new SoundPlayer(Properties.Resources.frcLimit);
		public static readonly SoundPlayer VoltLimSound = new SoundPlayer(Properties.Resources.voltLimit);
		public static readonly SoundPlayer LimSwitchSound = new SoundPlayer(Properties.Resources.limitSwitch);
		public static readonly SoundPlayer ShutdownSound = new SoundPlayer(Properties.Resources.shutdown);
		public static readonly SoundPlayer OnlineSound = new SoundPlayer(Properties.Resources.online);
		public static readonly SoundPlayer OfflineSound = new SoundPlayer(Properties.Resources.offline);

		/// <summary>
		/// While true, ResetAndPlay returns at once for every instance.
		/// </summary>
		public static bool Disabled { get; set; } = false;




		/// <summary>
		/// The flags are read at each event, so changing them on this object takes effect without
		/// resubscribing.
		/// </summary>
		private readonly SoundSettings m_soundSettings;
		private readonly INetworkTree m_networkTree;
		/// <summary>
		/// These stay null when no node was active at construction or the node lacks the field;
		/// handlers and Dispose check for null.
		/// </summary>
		private readonly IParamField m_trqSat;
		private readonly IParamField m_busVoltSat;
		private readonly IParamField m_posLimit;
		private readonly IParamField m_negLimit;
		private readonly IParamField m_shutdown;




		/// <summary>
		/// Binds to the application-wide network tree and settings.
		/// </summary>
		public SoundEvents() : this(ClearView.Instance.NetworkTree, ClearView.Instance.Settings)
		{
		}

		internal SoundEvents(INetworkTree networkTree, PersistentAppSettings settings)
		{
			m_soundSettings = settings.SoundSettings;
			m_networkTree = networkTree;

			foreach (var network in networkTree.Networks)
				network.PropertyChanged.AddHandler(OnNetworkPropertyChanged);

			// Fields are bound once, to whichever node is active at this moment.
			var node = networkTree.ActiveNode;

			if (node != null) {
				// TryGetField sets the field through out, and only a found field gets a handler.
				if (node.TryGetField(ParameterKeys.MOTOR_SAMPLED_INFO, "TrqSat", out m_trqSat))
					m_trqSat.ValueChanged.AddHandler(TrqSatRaised);
				if (node.TryGetField(ParameterKeys.MOTOR_SAMPLED_INFO, "BusVoltSat", out m_busVoltSat))
					m_busVoltSat.ValueChanged.AddHandler(BusVoltSatRaised);
				if (node.TryGetField(ParameterKeys.MOTOR_INPUTS_STATUS, "InPosLimit", out m_posLimit))
					m_posLimit.ValueChanged.AddHandler(PosLimRaised);
				if (node.TryGetField(ParameterKeys.MOTOR_INPUTS_STATUS, "InNegLimit", out m_negLimit))
					m_negLimit.ValueChanged.AddHandler(NegLimRaised);
				if (node.TryGetField(ParameterKeys.MOTOR_INPUTS_STATUS, "ShutdownState", out m_shutdown))
					m_shutdown.ValueChanged.AddHandler(ShutdownRaised);
			}
		}

		private void TrqSatRaised(object sender, EventArgs args)
		{
			// Plays only for a nonzero value, so a change back to zero is silent.
			if (m_trqSat != null && m_trqSat.Value != 0 && m_soundSettings.TorqueLimitSoundEnabled)
				ResetAndPlay(TrqLimSound);
		}

		private void BusVoltSatRaised(object sender, EventArgs args)
		{
			if (m_busVoltSat != null && m_busVoltSat.Value != 0 && m_soundSettings.VoltLimitSoundEnabled)
				ResetAndPlay(VoltLimSound);
		}

		private void PosLimRaised(object sender, EventArgs args)
		{
			if (m_posLimit != null && m_posLimit.Value != 0 && m_soundSettings.LimitSwitchSoundEnabled)
				ResetAndPlay(LimSwitchSound);
		}

		private void NegLimRaised(object sender, EventArgs args)
		{
			// Both limit switches share one sound and one settings flag.
			if (m_negLimit != null && m_negLimit.Value != 0 && m_soundSettings.LimitSwitchSoundEnabled)
				ResetAndPlay(LimSwitchSound);
		}

		private void ShutdownRaised(object sender, EventArgs args)
		{
			// Only the value 3 plays; every other shutdown value is silent.
			if (m_shutdown != null && m_shutdown.Value == 3 && m_soundSettings.ShutdownSoundEnabled)
				ResetAndPlay(ShutdownSound);
		}

		private void OnNetworkPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// Changes to other properties are ignored, as are senders that are not INetwork.
			if (args.PropertyName == nameof(INetwork.Online)) {
				var network = sender as INetwork;

				if (network != null && m_soundSettings.OnlineOfflineSoundEnabled)
					ResetAndPlay(network.Online ? OnlineSound : OfflineSound);
			}
		}

		public static void ResetAndPlay(SoundPlayer p)
		{
			// If another thread holds the player's lock, the cue is dropped instead of waiting.
			// SoundPlayer.Play returns while the sound plays, so the lock is held only while
			// playback starts.
			if (Disabled || !Monitor.TryEnter(p))
				return;

			// Rewinds the stream so that a repeated cue plays from the start.
			p.Stream.Position = 0;
			p.Play();

			Monitor.Exit(p);
		}

		public void Dispose()
		{
			m_trqSat?.ValueChanged.RemoveHandler(TrqSatRaised);
			m_busVoltSat?.ValueChanged.RemoveHandler(BusVoltSatRaised);
			m_posLimit?.ValueChanged.RemoveHandler(PosLimRaised);
			m_negLimit?.ValueChanged.RemoveHandler(NegLimRaised);
			m_shutdown?.ValueChanged.RemoveHandler(ShutdownRaised);

			foreach (var network in m_networkTree.Networks)
				network.PropertyChanged.RemoveHandler(OnNetworkPropertyChanged);

			// These players are static, so disposing them here affects every other SoundEvents
			// instance.
			TrqLimSound.Dispose();
			VoltLimSound.Dispose();
			LimSwitchSound.Dispose();
			ShutdownSound.Dispose();
			OnlineSound.Dispose();
			OfflineSound.Dispose();
		}
	}
}
