/*
 * Keeps an integer progress value clamped to MinProgress..MaxProgress and raises ProgressChanged
 * through a weak event on every set. The scaled setters map a sub-task's own range onto this
 * tracker's range, and AddProgress steps from the current value. All of them funnel through
 * SetCurrentProgress, so clamping and notification happen in one place.
 */
using Syraren.Applications.IOHubEthernetConfig.Model.Events;
using Syraren.Utilities.WeakEvents;

namespace Syraren.Applications.IOHubEthernetConfig.Model.Utils
{
    public class ProgressTracker(int minProgress, int maxProgress, string trackerStage)
    {
        private int m_currentProgress = minProgress;
        private readonly WeakEvent<ValueChangedEventArgs<int>> m_progressChanged = [];
        private readonly WeakEvent<ValueChangedEventArgs<string>> m_trackerStageChanged = [];
        public IWeakEvent<ValueChangedEventArgs<int>> ProgressChanged => m_progressChanged;
        public IWeakEvent<ValueChangedEventArgs<string>> TrackerStageChanged => m_trackerStageChanged;

        public int MinProgress { get; } = minProgress;
        public int MaxProgress { get; } = maxProgress;
        private string m_trackerStage = trackerStage;
        public string TrackerStage
        {
            get => m_trackerStage;
            set
            {
                var oldValue = m_trackerStage;
                m_trackerStage = value;
                m_trackerStageChanged.Invoke(this, new ValueChangedEventArgs<string>(m_trackerStage, oldValue));
            }
        }
        public int CurrentProgress => m_currentProgress;
        /// <summary>
        /// With a range of 0 to 100, a value of 130 is stored as 100. The event fires even when the
        /// value does not change, carrying the old and new values.
        /// </summary>
        public void SetCurrentProgress(int value)
        {
            var oldValue = m_currentProgress;
            m_currentProgress = Math.Max(Math.Min(value, MaxProgress), MinProgress);
            m_progressChanged.Invoke(this, new ValueChangedEventArgs<int>(m_currentProgress, oldValue));
        }

        /// <summary>
        /// With a tracker range of 20 to 80, progress 5 in 0 to 10 gives 0.5 * 60 + 20 = 50; the
        /// cast truncates any fraction.
        /// </summary>
        public void SetScaledProgress(int progress, int min, int max)
        {
            var totalWork = max - min;
            var progPercent = (double)(progress - min) / totalWork;
            SetCurrentProgress((int)(progPercent * (MaxProgress - MinProgress) + MinProgress));
        }

        /// <summary>
        /// With min 0, max 10, initial 4 and progress 3, this gives 3/6 * 6/10 + 4/10 = 0.7, which is 70
        /// on a 0 to 100 tracker. Progress 6 gives 1.0, which is 100.
        /// </summary>
        public void SetScaledProgress(int progress, int min, int max, int initial)
        {
            var totalWork = max - min;
            // percentage is computed as previous progress (initial / progScale) plus remaining progress (progScale - initial) * calculated progress
            var progPercent = ((double)(progress - min) / (totalWork - initial)) * ((double)(totalWork - initial) / totalWork) + ((double)initial / totalWork);
            SetCurrentProgress((int)(progPercent * (MaxProgress - MinProgress) + MinProgress));
        }

        public void AddProgress(int amount)
        {
            SetCurrentProgress(CurrentProgress + amount);
        }
    }
}
