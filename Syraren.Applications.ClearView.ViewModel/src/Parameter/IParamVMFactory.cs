/*
 * Creates parameter view models from a node and either a parameter key or a parameter object, in
 * plain form or as shadow view models that add CommitValue. Generic helpers build a view model
 * from a typed parameter with or without units. General and EtherCAT parameters have separate
 * groups of methods. Try methods return a tuple whose bool reports success, paired with the view
 * model.
 */
using System;
using sFndCLIWrapper;
using Syraren.Applications.ClearView.Model.Nodes;
using Syraren.Applications.ClearView.Model.Parameters;
using Syraren.Applications.ClearView.Model.Parameters.EtherCAT;
using ValueTuple = System.ValueTuple;

namespace Syraren.Applications.ClearView.ViewModel.Parameter;

public interface IParamVMFactory
{
    /// <summary>
    /// Looks the parameter up by key on the node. The name format defaults to the long display
    /// form, and nameOverride, formatString and both unit overrides default to null.
    /// </summary>
    public (bool success, IParameterVM vm) TryCreate(INode node, ParameterKeys key, ParamNameFormat nameFormat = ParamNameFormat.DisplayLong,
        string formatString = null, string nameOverride = null, string unitOverrideCnts = null, string unitOverrideRPM = null);

    /// <summary>
    /// Takes the parameter object itself instead of a key. Create below takes the same inputs but
    /// returns the view model directly, with the name format as its last optional argument.
    /// </summary>
    public (bool success, IParameterVM vm) TryCreate(INode node, INodeParameterBase parameterBase, string parameterName = null, string formatString = null, string unitOverrideCnts = null, string unitOverrideRPM = null);
    public IParameterVM Create(INode node, INodeParameterBase parameterBase, string parameterName = null, string formatString = null, string unitOverrideCnts = null, string unitOverrideRPM = null, ParamNameFormat nameFormat = ParamNameFormat.DisplayLong);
    /// <summary>
    /// Shadow counterparts return IParamShadowVM. canModifyAlways defaults to false and is their
    /// only extra option; they take no unit overrides.
    /// </summary>
    public (bool success, IParamShadowVM vm) TryCreateShadow(INode node, ParameterKeys key, ParamNameFormat nameFormat = ParamNameFormat.DisplayLong,
        string formatString = null, string nameOverride = null, bool canModifyAlways = false);

    public (bool success, IParamShadowVM vm) TryCreateShadow(INode node, INodeParameterBase parameterBase, string parameterName = null, string formatString = null,
        bool canModifyAlways = false);

    public IParamShadowVM CreateShadow(INode node, INodeParameterBase parameterBase, string parameterName = null, string formatString = null,
        bool canModifyAlways = false);

    #region Units
    // ReSharper disable once UnusedMemberInSuper.Global
    public IParameterVM CreateWithUnits<T>(INodeParameter<T> parameter, INode node, string parameterName,
        string formatString, string unitOverrideCnts, string unitOverrideRPM)
                          where T : IConvertible, IComparable;

    /// <summary>
    /// The typed creators constrain T to IConvertible and IComparable. The unitless form needs no
    /// node, while the with-units form takes the node plus unitOverrideCnts and unitOverrideRPM.
    /// </summary>
    public IParameterVM CreateUnitless<T>(INodeParameter<T> parameter, string parameterName, string formatString) where T : IConvertible, IComparable;

    // ReSharper disable once UnusedMemberInSuper.Global
    public IParamShadowVM CreateWithUnitsShadow<T>(INodeParameter<T> parameter, INode node, string parameterName, string formatString, bool canModifyAlways = false) where T : IConvertible, IComparable;
    public IParamShadowVM CreateUnitlessShadow<T>(INodeParameter<T> parameter, string parameterName, string formatString, bool canModifyAlways = false) where T : IConvertible, IComparable;
    #endregion


    #region EtherCAT Specific
    /// <summary>
    /// EtherCAT creators take a single unitOverride instead of the unitOverrideCnts and
    /// unitOverrideRPM pair.
    /// </summary>
    public IParameterVM Create(INode node, IEcParameterBase parameterBase,
        string nameOverride = null, string formatString = null,
        string unitOverride = null);

    // ReSharper disable once UnusedMemberInSuper.Global
    public IParameterVM CreateWithUnits<T>(IEcParameter<T> parameter, INode node,
         bool writeInExpertOnly, string nameOverride = null, string formatString = null, string unitOverride = null)
        where T : IConvertible, IComparable;

    /// <summary>
    /// writeInExpertOnly has no default here, so every EtherCAT typed or shadow call must state it.
    /// </summary>
    public IParameterVM CreateUnitless<T>(IEcParameter<T> parameter, bool writeInExpertOnly,
         string nameOverride = null, string formatString = null, string unitOverride = null)
        where T : IConvertible, IComparable;

    public IParamShadowVM CreateShadow(INode node, IEcParameterBase parameterBase, bool writeInExpertOnly,
        string nameOverride = null, string formatString = null, string unitOverride = null);

    // ReSharper disable once UnusedMemberInSuper.Global
    public IParamShadowVM CreateWithUnitsShadow<T>(IEcParameter<T> parameter, INode node, bool writeInExpertOnly,
        string nameOverride = null, string formatString = null, string unitOverride = null)
        where T : IConvertible, IComparable;

    public IParamShadowVM CreateUnitlessShadow<T>(IEcParameter<T> parameter, bool writeInExpertOnly,
        string nameOverride = null, string formatString = null, string unitOverride = null)
        where T : IConvertible, IComparable;
    #endregion EtherCAT
}
