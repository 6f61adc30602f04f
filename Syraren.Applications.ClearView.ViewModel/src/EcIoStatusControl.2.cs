/*
 * Presents two EtherCAT digital I/O points, A and B, as bindable on/off states, labels, "is set
 * up" flags and text explaining what each input controls. The constructor reads parameters and
 * fields from one node and subscribes to their changes. Output-related changes go through
 * UpdateOutputs, which raises IoA/IoB notifications and recomputes the labels. Changes to the
 * DigitalIOControl register, homing method or auto-brake field rerun UpdateInputSetup and
 * UpdateInputMessages. Dispose detaches the same handlers and disposes the two field view models.
 */
using System;
using System.Text;

using sFndCLIWrapper;

using Syraren.Applications.ClearView.Model;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Events;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using Syraren.Applications.ClearView.Model.Nodes.EtherCAT;
using Syraren.Applications.ClearView.ViewModel.Field;

using Syraren.Utilities.MvvmToolKit;

namespace Syraren.Applications.ClearView.ViewModel {

   #region *** EcIoStatusControl Class ***

   class EcIoStatusControl : ObservableObject, IRebindToActiveNode, IIoStatusControl {
      /// <summary>
      ///   Constructor that takes no argument, will use the <see cref="ClearView.NetworkTree"/> to look for 
      ///   the <see cref="Syraren.Applications.ClearView.Model.Nodes.INode"/>, and use the <see cref="Field.FieldVMFactory"/>
      /// </summary>
      public EcIoStatusControl()
         :this(ClearView.Instance.NetworkTree.ActiveNode, Field.FieldVMFactory.Instance) { }

      /// <summary>
      /// Keeps this default when no node was given, because UpdateInputLabels then never runs.
      /// </summary>
      public String      IoALabel { get; private set; } = "I/O A";
      public String      IoBLabel { get; private set; } = "I/O B";
      /// <summary>
      /// With a null node nothing is read or subscribed, so IoA and IoB stay false and the messages
      /// stay null. Otherwise the handlers are attached before the three initial updates, so the
      /// properties start populated and stay current.
      /// </summary>
      internal EcIoStatusControl(INode node, IFieldVMFactory fieldViewModelFactory) {
         m_node = node;
         if (null != m_node) {
            m_inAViewModel = fieldViewModelFactory.Create( m_node, 
                                                           ParameterKeys.InputStatus, 
                                                           "InA",
                                                           null);
            m_inBViewModel = fieldViewModelFactory.Create( m_node,
                                                           ParameterKeys.InputStatus,
                                                           "InB",
                                                           null);
            // Both field view models read the same InputStatus parameter and differ only in the
            // field name.
            m_inAViewModel.ValueChanged.AddHandler(UpdateOutputs);
            m_inBViewModel.ValueChanged.AddHandler(UpdateOutputs);
            
            // Each TryGetParam/TryGetField may leave its field null, which is why every later use
            // goes through a null check or "?.".
            m_node.TryGetParam( EtherCatParameterKeys.Digital_Inputs, 0, out m_digitalInputs);
            m_digitalInputs?.ValueChanged.AddHandler(UpdateOutputs);
            // The same parameter key is read twice: sub-index 1 goes into m_digitalOutputs and
            // sub-index 2 into m_digitalOutputsMask.
            m_node.TryGetParam( EtherCatParameterKeys.DigitalOutputsCfg, 
                                             1, out m_digitalOutputs);
            m_node.TryGetParam( EtherCatParameterKeys.DigitalOutputsCfg,
                                             2, out m_digitalOutputsMask);
            m_digitalOutputs?.ValueChanged.AddHandler(UpdateOutputs);
            m_digitalOutputsMask?.ValueChanged.AddHandler(UpdateOutputs);

            // The whole register is subscribed instead of each field, so a change to any source or
            // inversion field reruns setup and messages.
            m_node.TryGetBitFieldParam( ParameterKeys.DigitalIOControl, out m_inputMapReg);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "NegLimSwitchSrc", out m_negLimSwitchSrcField);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "NegLimSwitchSrcIsInverted", out m_negLimSwitchInvertedField);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "PosLimSwitchSrc", out m_posLimSwitchSrcField);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "PosLimSwitchSrcIsInverted", out m_posLimSwitchInvertedField);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "HomeSwitchSrc", out m_homeSwitchSrcField);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "InterlockSrc", out m_interlockSrcField);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "InterlockSrcIsInverted", out m_interlockInvertedField);
            m_node.TryGetParam( EtherCatParameterKeys.HomingMethod,          0, out m_homingMethod);
            m_homingMethod?.ValueChanged.AddHandler(UpdateInputSetup);
            m_homingMethod?.ValueChanged.AddHandler(UpdateInputMessages);
            m_inputMapReg?.ValueChanged.AddHandler(UpdateInputSetup);
            m_inputMapReg?.ValueChanged.AddHandler(UpdateInputMessages);
            m_node.TryGetField( ParameterKeys.DigitalIOControl, "AutoBrake", out m_autoBrakeField);
            m_autoBrakeField?.ValueChanged.AddHandler(UpdateOutputs);
            m_autoBrakeField?.ValueChanged.AddHandler(UpdateInputSetup);
            m_autoBrakeField?.ValueChanged.AddHandler(UpdateInputMessages);
            UpdateInputLabels(this, EventArgs.Empty);
            UpdateInputSetup(this, EventArgs.Empty);
            UpdateInputMessages(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// True when input A reads on or output A is driven, so the point shows active in either
      /// role.
      /// </summary>
      public Boolean IoA
         => (m_inAViewModel?.ValueBool ?? false) || OutA;
      /// <summary>
      /// Needs both output parameters, and each raw value must have at least three bytes. Bit 0x01
      /// of byte 2 must be set in both. For example, 0x03 and 0x01 give 0x01, so the result is
      /// true.
      /// </summary>
      private Boolean OutA {
         get {
            if ( (null != m_digitalOutputs) && (null != m_digitalOutputsMask)) {
               Byte[] outsMask   = m_digitalOutputs.ValueRaw;
               Byte[] outsAll    = m_digitalOutputsMask.ValueRaw;

               return ( (outsMask[2] & outsAll[2] & 0x01) == 0x01);
            }
            return false;
         }
      }

      public Boolean IoB
         => (m_inBViewModel?.ValueBool ?? false) || OutB;
      private Boolean OutB {
         get {
            if ((null != m_digitalOutputs) && (null != m_digitalOutputsMask)) {
               // With auto-brake on (field value 1), output B is taken from bit 0x04 of the
               // digital inputs' byte 2 instead of the output bytes. For example, 0x06 & 0x04 =
               // 0x04 gives true. This branch is still reached only when both output parameters
               // exist.
               if ( (m_autoBrakeField?.Value == 1u) && (null != m_digitalInputs)) {
                  return (m_digitalInputs.ValueRaw[2] & 0x04) == 0x04; 
               }
               Byte[] outsMask   = m_digitalOutputs.ValueRaw;
               Byte[] outsAll    = m_digitalOutputsMask.ValueRaw;

               // Otherwise the same test as OutA is applied to bit 0x02.
               return ( (outsMask[2] & outsAll[2] & 0x02) == 0x02);
            }
            return false;
         }
      }

      public Boolean IoAIsSetUp {
         get => m_inputAIsSetup;
         private set => SetProperty(ref m_inputAIsSetup, value);
      }

      public Boolean IoBIsSetUp {
         get => m_inputBIsSetup;
         private set => SetProperty(ref m_inputBIsSetup, value);
      }

      public String     IoAMessage {
         get => m_inputAMessage;
         private set => SetProperty(ref m_inputAMessage, value);
      }
      
      public String     IoBMessage {
         get => m_inputBMessage;
         private set => SetProperty(ref m_inputBMessage, value);
      }

      /// <summary>
      /// A single handler rebuilds both messages, because one register change can move a function
      /// from A to B.
      /// </summary>
      public void UpdateInputMessages(Object sender, EventArgs e) {
         IoAMessage = BuildInputMessage(true);
         IoBMessage = BuildInputMessage(false);
      }

      /// <summary>
      /// True only for homing-method values 19 to 22 inclusive, and false if the parameter is
      /// missing.
      /// </summary>
      private Boolean SensorHomingActive()
         => (   (null != m_homingMethod)
             && (m_homingMethod.Value >= 19)
             && (m_homingMethod.Value <= 22));

      /// <summary>
      /// A source field value of 1 selects input A and 2 selects input B, and an inverted value of
      /// 1 makes the trigger "Off". Each matching function adds one line. For example, neg-limit
      /// source 1 with inverted 1, plus home source 1 with homing method 6, gives "Limit CW motion
      /// when Input turns Off\nUsed as home switch, Homing Method not set to use home switch".
      /// </summary>
      private String BuildInputMessage(Boolean forInputA) {
         StringBuilder sb = new StringBuilder();
         if (   (forInputA && (m_negLimSwitchSrcField?.Value == 1u))
             || (!forInputA && (m_negLimSwitchSrcField?.Value == 2u))) {
            sb.Append("Limit CW motion when Input turns " + ((m_negLimSwitchInvertedField?.Value == 1u) ? "Off" : "On"));
         }
         if (   (forInputA && (m_posLimSwitchSrcField?.Value == 1u))
             || (!forInputA && (m_posLimSwitchSrcField?.Value == 2u))) {
            if (sb.Length > 0) { sb.Append("\n"); }
            sb.Append("Limit CCW motion when Input turns " + ((m_posLimSwitchInvertedField?.Value == 1u) ? "Off" : "On"));
         }
         if (   (forInputA && (m_homeSwitchSrcField?.Value == 1u))
             || (!forInputA && (m_homeSwitchSrcField?.Value == 2u))) {
            if (sb.Length > 0) { sb.Append("\n"); }
            sb.Append("Used as home switch");
            if (!SensorHomingActive()) { sb.Append(", Homing Method not set to use home switch"); }
         }
         if (   (forInputA && (m_interlockSrcField?.Value == 1u))
             || (!forInputA && (m_interlockSrcField?.Value == 2u))) {
            if (sb.Length > 0) { sb.Append("\n"); }
            sb.Append("Interlock when Input turns " + ((m_interlockInvertedField?.Value == 1u) ? "Off" : "On"));
         }
         // Auto-brake is reported only for B, matching OutB's use of it.
         if ( !forInputA && (m_autoBrakeField?.Value == 1u)) {
            if (sb.Length > 0) { sb.Append("\n"); }
            sb.Append("Output B is set to Auto-Brake");
         }
         // When nothing matched, a fallback such as "Input A not set to control anything" is
         // returned instead of an empty string.
         return ((sb.Length > 0) ? sb.ToString() : ((forInputA) ? "Input A" : "Input B") + " not set to control anything");
      }

      /// <summary>
      /// "I/O A" means neither input nor output is on. Input takes priority over output when both
      /// are on. The labels are assigned without SetProperty, so notifications for both are always
      /// raised at the end.
      /// </summary>
      private void UpdateInputLabels (Object sender, EventArgs e) {
         if (null != m_node) {
            if (!IoA) {
               IoALabel = "I/O A";
            } else if (m_inAViewModel?.ValueBool ?? false) {
               IoALabel = "Input A";
            } else {
               IoALabel = "Output A";
            }
            if (!IoB) {
               IoBLabel = "I/O B";
            } else if (m_inBViewModel?.ValueBool ?? false) {
               IoBLabel = "Input B";
            } else {
               IoBLabel = "Output B";
            }
         }
         OnPropertyChanged(nameof(IoALabel));
         OnPropertyChanged(nameof(IoBLabel));
      }
      private void UpdateOutputs (Object sender, EventArgs e) {
         OnPropertyChanged(nameof(IoA));
         OnPropertyChanged(nameof(IoB));
         // The labels depend on IoA/IoB, so they are recomputed on every output change.
         UpdateInputLabels( sender, e); // No need to attach this to an input or output event as it is itself called by them
      }
      /// <summary>
      /// Since we have no Input mode, we are simply always in switch mode for this.
      /// </summary>
      public Boolean SwCommandMode => true;
      /// <summary>
      /// A counts as set up if any limit, home or interlock source points at it. B is set up by the
      /// same sources at value 2, or by auto-brake. The homing method is not read here, although
      /// its changes also trigger this method.
      /// </summary>
      private void UpdateInputSetup (Object sender, EventArgs e) { 
         Boolean homeSwitchOnInputA = (m_homeSwitchSrcField?.Value == 1u);
         Boolean homeSwitchOnInputB = (m_homeSwitchSrcField?.Value == 2u);
         Boolean limitsOnInputA = (m_negLimSwitchSrcField?.Value == 1u)
                                  || (m_posLimSwitchSrcField?.Value == 1u);
         Boolean usesInputA = (limitsOnInputA || homeSwitchOnInputA)
                              || (m_interlockSrcField?.Value == 1u);
         IoAIsSetUp = usesInputA;

         Boolean limitsOnInputB = (m_negLimSwitchSrcField?.Value == 2u)
                                  || (m_posLimSwitchSrcField?.Value == 2u);
         Boolean usesInputB = (limitsOnInputB || homeSwitchOnInputB)
                              || (m_interlockSrcField?.Value == 2u)
                              || (m_autoBrakeField?.Value == 1u);
         IoBIsSetUp = usesInputB;
      }
      #region VM Life-Cycle
      /// <summary>
      /// IsDisposed prevents a second pass from removing handlers twice. The node check mirrors the
      /// constructor, which wires nothing without a node.
      /// </summary>
      protected override void Dispose(Boolean disposing) {
         if (!IsDisposed) {
            base.Dispose(disposing);
            if (disposing && (null != m_node)) {
               // This removes exactly the handler pairs added in the constructor; leaving any one
               // in place would keep this object reachable from that parameter.
               m_inAViewModel?.ValueChanged.RemoveHandler(UpdateOutputs);
               m_inBViewModel?.ValueChanged.RemoveHandler(UpdateOutputs);
               m_digitalInputs?.ValueChanged.RemoveHandler(UpdateOutputs);
               m_digitalOutputs?.ValueChanged.RemoveHandler(UpdateOutputs);
               m_digitalOutputsMask?.ValueChanged.RemoveHandler(UpdateOutputs);
               m_homingMethod?.ValueChanged.RemoveHandler(UpdateInputSetup);
               m_homingMethod?.ValueChanged.RemoveHandler(UpdateInputMessages);
               m_inputMapReg?.ValueChanged.RemoveHandler(UpdateInputSetup);
               m_inputMapReg?.ValueChanged.RemoveHandler(UpdateInputMessages);
               m_autoBrakeField?.ValueChanged.RemoveHandler(UpdateOutputs);
               m_autoBrakeField?.ValueChanged.RemoveHandler(UpdateInputSetup);
               m_autoBrakeField?.ValueChanged.RemoveHandler(UpdateInputMessages);
               // Only the two factory-created field view models are disposed. The node and its
               // parameters are not disposed here.
               m_inAViewModel?.Dispose();
               m_inBViewModel?.Dispose();
            }
         }
      }
      #endregion VM Life-Cycle
      /// <summary>
      /// Readonly, so the node chosen at construction stays fixed for this object's lifetime.
      /// </summary>
      private readonly INode           m_node                     = null;
      private readonly IFieldVM        m_inAViewModel             = null;
      private readonly IFieldVM        m_inBViewModel             = null;

      /// <summary>
      /// Digital inputs come from sub-index 0 and are used only for the auto-brake case of OutB.
      /// </summary>
      private readonly IEcParameter<Double> m_digitalInputs       = null;
      private readonly IEcParameter<Double> m_digitalOutputs      = null;
      private readonly IEcParameter<Double> m_digitalOutputsMask  = null;
      /// <summary>
      /// Kept only for its change event; the individual fields below are what get read.
      /// </summary>
      private readonly IBitFieldParam       m_inputMapReg         = null;
      private readonly IParamField          m_negLimSwitchSrcField = null;
      private readonly IParamField          m_negLimSwitchInvertedField = null;
      private readonly IParamField          m_posLimSwitchSrcField = null;
      private readonly IParamField          m_posLimSwitchInvertedField = null;
      private readonly IParamField          m_homeSwitchSrcField  = null;
      private readonly IParamField          m_interlockSrcField   = null;
      private readonly IParamField          m_interlockInvertedField   = null;
      private readonly IParamField          m_autoBrakeField   = null;
      private readonly IEcParameter<Double> m_homingMethod        = null;

      /// <summary>
      /// Backing fields for IoAIsSetUp/IoBIsSetUp, written through SetProperty so notifications
      /// fire only on change.
      /// </summary>
      private Boolean m_inputAIsSetup = false;
      private Boolean m_inputBIsSetup = false;
      /// <summary>
      /// These stay null until UpdateInputMessages first runs, which happens only when a node
      /// exists.
      /// </summary>
      private String  m_inputAMessage;
      private String  m_inputBMessage;
   }


   #endregion *** EcIoStatusControl Class ***
}
