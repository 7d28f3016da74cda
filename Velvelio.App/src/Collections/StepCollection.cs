/*
 * Ordered wizard steps with a current index and previous and next commands. A forward move
 * validates every step passed over and stops at the first failing one. A backward move never
 * validates. On the last step, Next raises Finished instead of advancing, once the current step
 * validates.
 */
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Velvelio.App.Collections
{
    public class StepCollection : ObservableCollection<IStep>
    {
        int stepIndex;

        public event EventHandler Finished;

        public IRelayCommand PreviousStepCommand { get; private set; }
        public IRelayCommand NextStepCommand { get; private set; }

        public bool IsFirstStep => StepIndex == 0;
        public bool IsLastStep => StepIndex == Count - 1;
        public IStep CurrentStep => this[StepIndex];

        public StepCollection()
        {
            PreviousStepCommand = new RelayCommand(PreviousStep);
            NextStepCommand = new RelayCommand(NextStep);
        }

        /// <summary>
        /// The setter rejects indexes outside 0 to Count-1 and ignores the current value. On a
        /// forward jump it redirects to the first invalid step in between. Example: at step 0,
        /// setting 3 validates steps 0, 1 and 2; if step 1 fails, the index becomes 1 and step 1 is
        /// shown instead.
        /// </summary>
        public int StepIndex
        {
            get => stepIndex;
            set
            {
                if (value < 0 || value >= Count)
                {
                    throw new ArgumentException(string.Format("The step number should be between 0 and {0}", Count), nameof(value));
                }

                if (value != stepIndex)
                {
                    if (!ValidateFromTo(stepIndex, value))
                        return;

                    stepIndex = value;

                    // The new step is notified before listeners see the property changes.
                    CurrentStep.OnStepShown();

                    OnPropertyChanged(nameof(StepIndex));
                    OnPropertyChanged(nameof(CurrentStep));
                    OnPropertyChanged(nameof(IsFirstStep));
                    OnPropertyChanged(nameof(IsLastStep));
                    OnPropertyChanged(nameof(CurrentStep));
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        void PreviousStep()
        {
            if (!IsFirstStep)
                StepIndex--;
        }

        void NextStep()
        {
            if (!CurrentStep.Validate())
                return;

            if (IsLastStep)
            {
                Finished?.Invoke(this, new EventArgs());
            }
            else
            {
                StepIndex++;
            }
        }

        /// <summary>
        /// Validates the steps before the current one, starting at the first, and moves back to the
        /// first one that fails. If all pass, the index stays put and true is returned; the current
        /// step itself is not checked.
        /// </summary>
        public bool ValidateFromFirstStep()
        {
            var lastIndex = Math.Min(Count, StepIndex);
            int i = 0;
            bool result = true;

            for (; i < lastIndex; i++)
            {
                if (!this[i].Validate())
                {
                    result = false;
                    break;
                }
            }

            if (StepIndex != i)
                StepIndex = i;

            return result;
        }

        /// <summary>
        /// A backward move passes with no validation.
        /// </summary>
        protected bool ValidateFromTo(int fromStep, int toStep)
        {
            if (fromStep > toStep)
                return true;

            for (var i = fromStep; i < toStep; i++)
            {
                if (!this[i].Validate())
                {
                    StepIndex = i;
                    return false;
                }
            }

            return true;
        }
    }
}
