using System.Collections.Generic;

using UnityEngine;
using Utils;

namespace Teltedor
{
    /// <summary>
    /// Adds a fixed amount to a named story variable and yields the new total; the amount is bound
    /// at construction, not read from the parameters.
    /// </summary>
    public class IncrementLogicFunction : LogicFunction
    {
        private LogicValue variableNameValue;
        private int incValue;

        /// <summary>
        /// Only the first parameter is used, as the variable name; the list must hold at least one
        /// entry.
        /// </summary>
        public IncrementLogicFunction(List<object> parameters, int amount)
        {
            variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
            incValue = amount;
        }
        public override object EvaluateInContext(LogicContext context)
        {
            // The name itself is a logic value, so it can be computed at evaluation time rather
            // than fixed in the JSON.
            var _variableName = variableNameValue.EvaluateAsStringInContext(context);
            var currentValue = context.GetVariableAsInt(_variableName);
            currentValue += incValue;
            context.SetVariable(_variableName, currentValue);
            // Returns the stored total, so the increment can be used inside a larger expression.
            return currentValue;
        }
    }

    /// <summary>
    /// Yields the floor of the base-10 logarithm of its argument as an int, e.g. 250 gives 2 and
    /// 0.05 gives -2.
    /// </summary>
    public class Log10LogicFunction : LogicFunction
    {
        private LogicValue value;

        public Log10LogicFunction(List<object> parameters)
        {
            value = LogicValue.CreateWithDefinition(parameters[0]);
        }
        public override object EvaluateInContext(LogicContext context)
        {
            var _value = value.EvaluateInContext(context);
            // Stays 0 when the argument evaluates to null after the error is logged.
            float floatValue = 0;
            if (_value == null)
            {
                Debug.LogError("Argument to binary logic function don't exist");
            } else 
            {
                floatValue = Convert.ChangeType<float>(_value);
            }
            int logValue = Mathf.FloorToInt(Mathf.Log10(floatValue));
            return logValue;
        }
    }

    public class NotLogicFunction : LogicFunction
    {
        private LogicValue value;
        public NotLogicFunction(List<object> parameters)
        {
            value = LogicValue.CreateWithDefinition(parameters[0]);
        }
        public override object EvaluateInContext(LogicContext context)
        {
            var _value = value.EvaluateAsBoolInContext(context);
            return !_value;
        }
    }

    /// <summary>
    /// Runs a named building block with its own parameter scope and returns whatever value the
    /// block leaves in the context.
    /// </summary>
    public class BuildingBlockFunction : LogicFunction
    {
        private string buildingBlockName;
        private Dictionary<string, LogicValue> parameters;
        public BuildingBlockFunction(string buildingBlockName, Dictionary<string, object> parameters)
        {
            this.buildingBlockName = buildingBlockName;
            this.parameters = new Dictionary<string, LogicValue>(parameters.Count);
            foreach (KeyValuePair<string, object> kv in parameters)
                this.parameters[kv.Key] = LogicValue.CreateWithDefinition(kv.Value);
        }

        public override object EvaluateInContext (LogicContext context)
        {
            // All parameters are evaluated before the new scope is pushed, so their expressions
            // still see the caller's building block values.
            Dictionary<string, object> unnamedParams = new Dictionary<string, object>();
            foreach (KeyValuePair<string, LogicValue> kv in parameters)
            {
                string paramName = kv.Key;
                object paramValue = kv.Value.EvaluateInContext(context);
                unnamedParams[paramName] = paramValue;
            }

            // Open the new building block scope (with any params)
            context.PushBuildingBlockScope();
            foreach (KeyValuePair<string, object> kv in unnamedParams)
                context.SetBuildingBlockValueForParamName(kv.Value, kv.Key);

            // Without an owning chunk nothing is evaluated and the return value is whatever the
            // context already holds.
            if (context.contextOwner != null)
            {
                StoryChunk context_owner = context.contextOwner as StoryChunk;
                context_owner.EvaluateBuildingBlock(buildingBlockName);
            }

            // Read before the pop, since popping the scope may discard the value the block set.
            object returnValue = context.ReturnValue;

            // Close the building block scope
            context.PopBuildingBlockScope();

            return returnValue;
        }
    }
}
