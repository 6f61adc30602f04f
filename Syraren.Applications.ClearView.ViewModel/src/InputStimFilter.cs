/*
 * Four filter states for an input override, with implicit values Off 0, Invalid 1, None 2 and On
 * 3; note that None is not the zero value.
 */
namespace Syraren.Applications.ClearView.ViewModel
{
    public enum InputStimFilter
    {
        Off,       // send False to register regardless
        Invalid,   // send last valid state to register
        None,      // send True when signal is off, and state is not active
        On         // send True to register when firmware detects On state (as per TriggerMode)


    }
}
