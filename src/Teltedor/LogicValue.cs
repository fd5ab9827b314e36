/*
 * Turns parsed JSON definitions into values that can be evaluated: CreateWithDefinition picks a
 * function, a building-block lookup or a literal. Each subclass answers EvaluateInContext against
 * a LogicContext, and the convenience methods wrap that call to coerce the result to bool or
 * string.
 */
using System.Collections.Generic;

namespace Teltedor
{
    public abstract class LogicValue
    {
        #region Abstract

        public abstract object EvaluateInContext(LogicContext context);

        #endregion

        #region Convenience

        /// <summary>
        /// Uses Convert.ToBoolean, so null gives false and non-zero numbers give true. Strings must
        /// read "true" or "false" in any case, or a FormatException is thrown.
        /// </summary>
        public bool EvaluateAsBoolInContext(LogicContext context)
        {
            var value = EvaluateInContext(context);
            return System.Convert.ToBoolean(value);
        }

        public string EvaluateAsStringInContext(LogicContext context)
        {
            var value = EvaluateInContext(context);
            if (value == null) 
                return string.Empty;

            return value.ToString();
        }

        #endregion

        #region Static Construction

        /// <summary>
        /// Function definitions are checked before buildingBlockValue, so a dictionary carrying
        /// both becomes a function. Lists and any dictionary matching neither test return null.
        /// </summary>
        public static LogicValue CreateWithDefinition(object def)
        {
            if (def is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = def as Dictionary<string, object>;

                if (LogicFunction.DictionaryContainsFunction(dict))
                    return LogicFunction.CreateFunctionWithDefinition(dict);
                
                if (dict.ContainsKey("buildingBlockValue"))
                    return new LogicBuildingBlockValue(dict["buildingBlockValue"] as string);
            }
            else if (def is string || ObjectIsNumber(def))
            {
                // bool passes ObjectIsNumber as well, so true and false definitions become
                // literals.
                return new LogicLiteralValue(def);
            }

            return null;
        }

        public static bool ObjectIsNumber(object obj)
        {
            // int/double is what we expect directly out of the JSON
            return obj is long || obj is double || obj is int || obj is float || obj is bool;
        }

        #endregion
    }
    
    public class LogicLiteralValue : LogicValue
    {
        private object value;
        public LogicLiteralValue(object val) {
            value = val;
        }

        public override object EvaluateInContext (LogicContext context)
        {
            return value;
        }
    }

    public class LogicBuildingBlockValue : LogicValue
    {
        private string valueName;
        public LogicBuildingBlockValue(string val) { 
            valueName = val;
        }

        public override object EvaluateInContext (LogicContext context)
        {
            // The name is resolved on every evaluation, so the result follows whatever the context
            // holds at that moment.
            return context.BuildingBlockValueForParamName(valueName);
        }
    }
}
