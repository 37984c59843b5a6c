/*
 * Runs a linear, step-by-step guide as a singleton and saves the current step index in PlayerPrefs
 * under the concrete type's name plus "Step". A subclass fills the list with AddStep or AddSteps
 * and decides through CanGuideStart when the guide may begin, after which GuideStart shows the
 * current step. ShowStep and its Next/Previous wrappers tear down the previous step, construct the
 * new one, save progress and check for completion. Coroutines retry failed construction and
 * validation every 0.1 seconds. An index equal to the step count means the guide is finished.
 */
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Guides
{
    public class GuidedGameplay<T> : Singleton<T> where T : Component
    {
        protected List<GuideStep> _steps;
        /// <summary>
        /// Records the last step action that succeeded; GuideStart treats any value other than
        /// Unstarted as already started, and ValidateCurrentStep keeps polling while it is
        /// Teardown.
        /// </summary>
        protected PerformStepMode _lastPerform;
        protected int _lastStepIndex = -1;
        protected int _currentStepIndex = -1;

        /// <summary>
        /// The list starts empty, so until steps are added HasGuideFinished reports true for a
        /// loaded index of 0, since 0 &gt;= 0.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Construt Steps
            _steps = new List<GuideStep>();

            // Load Progress
            LoadCurrentStep();
        }

        /// <summary>
        /// The base version never allows a start, so GuideStart returns false unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool CanGuideStart()
        {
            return false;
        }

        /// <summary>
        /// The checks run in order: skip, permission, finished. Only after they pass is an unset
        /// index of -1 moved to 0, so a refused start leaves the index untouched. Returns true only
        /// when it actually shows a step.
        /// </summary>
        public virtual bool GuideStart()
        {
            // Handle debug skip
            if (ProcessGuideSkipped())
            {
                return false;
            }

            // Guide can start
            if (!CanGuideStart())
            {
                return false;
            }

            // Guide Already Finished
            if (HasGuideFinished())
            {
                return false;
            }

            // Set current step to first step
            if (_currentStepIndex == -1)
            {
                _currentStepIndex = 0;
            }

            // Already started
            if (_lastPerform != PerformStepMode.Unstarted)
            {
                return false;
            }

            // Show Current Step
            ShowCurrentStep();
            return true;
        }

        /// <summary>
        /// Tears down the step being shown unless skipTeardown is set, then jumps the index to the
        /// step count and saves it, so the guide stays finished across sessions. On an already
        /// finished guide it does nothing beyond the log line.
        /// </summary>
        public virtual void GuideFinish(bool skipTeardown = false)
        {
            EditorLog.Log("Guide Finished: " + this.name);

            // Guide Already Finished
            if (HasGuideFinished())
            {
                return;
            }

            // Teardown Previous
            if (_currentStepIndex > -1 && _currentStepIndex < _steps.Count && !skipTeardown)
            {
                var lastStep = _steps[_currentStepIndex];
                lastStep.Teardown();
            }

            // Set Current To Finish
            _currentStepIndex = _steps.Count;

            // Save Progress
            SaveCurrentStep();

            // Check
            CheckIfFinished();
        }

        public virtual bool HasGuideStarted()
        {
            return _currentStepIndex > -1;
        }
        public virtual bool HasGuideFinished()
        {
            return _currentStepIndex >= _steps.Count;
        }

        /// <summary>
        /// Sends one Adjust analytics event with a one-based step number, e.g. index 2 is tagged
        /// "Guide Step 3"; nothing is sent once the index has reached the step count.
        /// </summary>
        public virtual void LogCurrentStep() {
            // Already Finished
            if(_currentStepIndex >= _steps.Count) {
                return;
            }

            // Log the step
            var currentStep = _steps[_currentStepIndex];
            IdleEngine.Modules.AnalyticsManager.instance.TagEvent(string.Format("Guide Step {0}", _currentStepIndex + 1), new Dictionary<string, object>(){
                {"Guide Name", this.GetType().Name},
                {"Step Number", _currentStepIndex + 1},
                {"Step Name", (currentStep!= null ? currentStep.GetType().Name : "Finished")},
            }, AnalyticsPlatform.Adjust);
        }

        public virtual void LoadCurrentStep()
        {
            // With no saved value PlayerPrefs returns 0, so a fresh guide loads index 0 rather
            // than -1.
            _currentStepIndex = PlayerPrefs.GetInt(this.GetType().Name + "Step");
            ProcessGuideSkipped();
        }

        bool ProcessGuideSkipped()
        {

            return false;
        }

        public virtual void SaveCurrentStep()
        {
            PlayerPrefs.SetInt(this.GetType().Name + "Step", _currentStepIndex);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns true once the index has reached or passed the step count.
        /// </summary>
        public virtual bool CheckIfFinished()
        {

            // Guide Finished
            if(_currentStepIndex >= _steps.Count) {
                EditorLog.Log(this.GetType().Name + " Guide Finished: " + _steps.Count +" Total Steps");
                LogCurrentStep();
                return true;
            }

            // Guide Still Running
            return false;
        }

        /// <summary>
        /// Clears the steps and the in-memory state but leaves the saved PlayerPrefs value
        /// unchanged; steps must be added again before the guide can run.
        /// </summary>
        public virtual void Reset()
        {
            // Teardown Previous
            if (_currentStepIndex > -1 && _currentStepIndex < _steps.Count)
            {
                var lastStep = _steps[_currentStepIndex];
                lastStep.Teardown();
            }
            _steps.Clear();
            _lastStepIndex = -1;
            _currentStepIndex = -1;
            _lastPerform = PerformStepMode.Unstarted;
        }

        // --- Steps ---

        public void AddStep(GuideStep step)
        {
            _steps.Add(step);
        }

        public void AddSteps(List<GuideStep> steps)
        {
            for (int i = 0; i < steps.Count; i++)
            {
                AddStep(steps[i]);
            }
        }

        /// <summary>
        /// There is no range check here. An index of the step count or more tears down the previous
        /// step and ends the guide, while a negative index makes ShowCurrentStep throw on the list
        /// lookup.
        /// </summary>
        public void ShowStep(int stepIndex)
        {
            // Save Step
            _lastStepIndex = _currentStepIndex;
            _currentStepIndex = stepIndex;
            ShowCurrentStep();
            SaveCurrentStep();

            // New Current and Check
            CheckIfFinished();
        }

        public void ShowCurrentStep()
        {
            // Teardown Previous
            if (_lastStepIndex > -1)
            {
                var lastStep = _steps[_lastStepIndex];
                if (lastStep.Teardown() == true)
                {
                    _lastPerform = PerformStepMode.Teardown;
                    EditorLog.Log(this.GetType().Name + " Step Ended: " + _lastStepIndex + " - " + lastStep.GetType().Name);
                }
            }

            // Guide Complete
            if (_currentStepIndex >= _steps.Count)
            {
                return;
            }

            // Construct This Step
            var currentStep = _steps[_currentStepIndex];
            if (currentStep.Construct() == true)
            {
                _lastPerform = PerformStepMode.Construct;
                LogCurrentStep();
                EditorLog.Log(this.GetType().Name + " Step Started: " + _currentStepIndex + " - " + currentStep.GetType().Name);
            }
            else
            {
                // Retries every 0.1 seconds, with no limit, until Construct returns true; ShowStep
                // saves the index without waiting for this.
                StartCoroutine(RetryShowCurrentStep());
                EditorLog.Log(this.GetType().Name + " Step Start Failed: " + _currentStepIndex + " - " + currentStep.GetType().Name);
            }
        }
        IEnumerator RetryShowCurrentStep()
        {
            yield return new WaitForSeconds(0.1f);
            ShowCurrentStep();
        }

        public void ShowPreviousStep(int offset = -1)
        {
            // Offsets are added to the current index, e.g. at index 3 ShowNextStep() shows 4 and
            // ShowPreviousStep() shows 2.
            ShowStep(_currentStepIndex + offset);
        }

        public void ShowNextStep(int offset = 1)
        {
            ShowStep(_currentStepIndex + offset);
        }

        /// <summary>
        /// Polls until the current step validates. While the last recorded action is a teardown, or
        /// Validate returns false, it schedules another check in 0.1 seconds, and once Validate
        /// passes it stops. It does nothing before the guide starts or after it finishes.
        /// </summary>
        public void ValidateCurrentStep()
        {
            // Validation
            if (_currentStepIndex == -1 || _currentStepIndex >= _steps.Count)
            {
                return;
            }
            var currentStep = _steps[_currentStepIndex];

            // Force Retry
            if (_lastPerform == PerformStepMode.Teardown)
            {
                StartCoroutine(RetryValidateCurrentStep());
            }
            // Validate
            else if (currentStep.Validate() == false)
            {
                StartCoroutine(RetryValidateCurrentStep());
            }
        }
        IEnumerator RetryValidateCurrentStep()
        {
            yield return new WaitForSeconds(0.1f);
            ValidateCurrentStep();
        }

        /// <summary>
        /// Needs a started, unfinished guide; an index of -1 or of the step count throws on the
        /// list lookup.
        /// </summary>
        public GuideStep CurrentStep()
        {
            return _steps[_currentStepIndex];
        }

        public int CurrentStepIndex()
        {
            return _currentStepIndex;
        }

    }
}
