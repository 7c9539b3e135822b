/*
 * Makes this module the EventSystem's current input module so that the other input modules on the
 * same EventSystem keep running alongside it. SetAsMainInputModule runs at Start and again on
 * every UpdateModule. When another module has taken over, it calls the private ChangeEventModule
 * by reflection to switch back. It then activates the other modules that ask to be activated and
 * moves this module to index 0 of the private m_SystemInputModules list. Process then forwards the
 * frame to every other module in that list, so they all share the one EventSystem tick.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel
{
    public class MultipleInputSystemSupport : BaseInputModule, ICoreSystem
    {
        protected override void Start()
        {
            SetAsMainInputModule();
        }

        public override void UpdateModule()
        {
            base.UpdateModule();
            SetAsMainInputModule();
        }

        private void SetAsMainInputModule()
        {
            // The early return means the reflection work runs only on frames when some other
            // module has become current.
            if (EventSystem.current.currentInputModule == this)
            { 
                return;
            }

            var inputModules = GetInputModules();
            // Reads the previous module's type name before the switch so the log can report it;
            // "None" covers the case where no module was current.
            var currentInputModuleName = EventSystem.current.currentInputModule != null ? EventSystem.current.currentInputModule.GetType().Name : "None";
            JalvirelDebug.Log("Setting up multiple input module support.  Previous primary input module was '"+ currentInputModuleName +"'");


            // Use reflection to switch the "current" event system input module to be this one
            var eventModuleSwitchFunc = EventSystem.current.GetType().GetMethod("ChangeEventModule", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(BaseInputModule) }, null);
            // ChangeEventModule is non-public, so the method handle found by reflection with a
            // BaseInputModule parameter is invoked on the current EventSystem with this module as
            // the argument.
            eventModuleSwitchFunc.Invoke(EventSystem.current, new object[] { this });
            EventSystem.current.UpdateModules();

            // Call activate on all modules that aren't this one
            foreach (var inputModule in inputModules)
            {
                // The other modules are no longer current, so each is activated here only if its
                // own ShouldActivateModule agrees.
                if (inputModule != this && inputModule.ShouldActivateModule())
                {
                    inputModule.ActivateModule();
                }
            }
            

            // Also move this input module to the top of the input modules array
            var newInputModules = GetInputModules();
            // The list comes back by reference from the field, so Remove and Insert change the
            // EventSystem's own list. A list of [A, this, B] becomes [this, A, B].
            if (newInputModules.IndexOf(this) != 0)
            {
                newInputModules.Remove(this);
                newInputModules.Insert(0, this);
            }
            // Writes the list back into m_SystemInputModules; with the same list object this is a
            // plain reassignment.
            SetInputModules(newInputModules);
        }

        /// <summary>
        /// GetInputModules and SetInputModules both look up the private field again on every call,
        /// and both act on whatever EventSystem.current is at that moment.
        /// </summary>
        private List<BaseInputModule> GetInputModules()
        {
            var eventSystem = EventSystem.current;
            var m_SystemInputModulesField = eventSystem.GetType().GetField("m_SystemInputModules", BindingFlags.NonPublic | BindingFlags.Instance);
            return m_SystemInputModulesField.GetValue(eventSystem) as List<BaseInputModule>;
        }

        private void SetInputModules(List<BaseInputModule> inputModules)
        {
            var eventSystem = EventSystem.current;
            var m_SystemInputModulesField = eventSystem.GetType().GetField("m_SystemInputModules", BindingFlags.NonPublic | BindingFlags.Instance);
            m_SystemInputModulesField.SetValue(eventSystem, inputModules);
        }


        public override void Process()
        {
            List<BaseInputModule> inputModules = GetInputModules();
            // Skipping this module prevents an endless recursion; every other module gets its
            // Process call in list order.
            foreach (var inputModule in inputModules)
            {
                // Don't process this input module itself (we're in its Process() function)
                if (inputModule == this) { continue; }

                inputModule.Process();
            }
        }
        

    }
    
}
