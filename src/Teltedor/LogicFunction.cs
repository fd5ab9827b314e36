/*
 * Builds and evaluates the logic expressions in story definitions. CreateFunctionWithDefinition
 * reads a definition dictionary and, through CreateFunctionNamed, picks a LogicFunction subclass.
 * Each subclass builds its operands once as LogicValue trees and evaluates them against a
 * LogicContext on every call. Variable functions read and write the context, HasRead asks the
 * owning StoryChunk, and BuildingBlockFunction pushes a parameter scope, has the owning chunk run
 * the named block, and returns the value that block left. The negated flag, set only by the
 * factory, lets one class serve both a test and its inverse.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Teltedor
{
	public class GetVariableLogicFunction : LogicFunction
	{
		LogicValue variableNameValue;
		
		public GetVariableLogicFunction(List<object> parameters)
		{
			// Only the first parameter is used, and it is evaluated on every call, so the variable
			// name itself can be computed.
			this.variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
		}
		
		public override object EvaluateInContext (LogicContext context)
		{
			var varName = variableNameValue.EvaluateAsStringInContext(context);
			var value = context.GetVariable(varName);
			if(value != null) {
				// When negated, a numeric value is inverted as a bool: 0 gives true and 3 gives
				// false.
				if(ObjectIsNumber(value) && negated) {
					bool result = !Convert.ToBoolean(value);
					return result;
				}
				return value;
			} else {
				Debug.LogWarning("GetVariableLogicFunction: Non-existent variable " + varName + ". Quietly returning zero/false.");
				// A missing variable reads as 0, or as 1 when negated, so FlagIsNotSet on a
				// never-set flag gives 1.
				if(negated) {
					return (Int64)1;
				}
				return (Int64)0;
			}
		}
	}
	
	public class SetVariableLogicFunction : LogicFunction
	{
		public LogicValue variableNameValue;
		public LogicValue valueToAssign;
		
		public SetVariableLogicFunction(List<object> parameters)
		{
			this.variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
			this.valueToAssign = LogicValue.CreateWithDefinition(parameters[1]);
		}
		
		public override object EvaluateInContext (LogicContext context)
		{
			var varName = variableNameValue.EvaluateAsStringInContext(context);
			var value = valueToAssign.EvaluateInContext(context);
			
			// The error is only logged; the value is still stored and returned.
			if(!ObjectIsNumber(value)) {
				Debug.LogError("Value was expected to be a number: " + value.ToString());
			}
			
			context.SetVariable(varName, value);
			return value;
		}
	}

	public class HasReadLogicFunction : LogicFunction
	{
		public LogicValue valStitchName;
		
		public HasReadLogicFunction(List<object> parameters)
		{
			this.valStitchName = LogicValue.CreateWithDefinition(parameters[0]);
		}
		
		public override object EvaluateInContext (LogicContext context)
		{
			var stitchName = valStitchName.EvaluateAsStringInContext(context);
			bool hasRead = false;
			// Read state comes from the owning StoryChunk; with any other owner or none, the
			// result is false before negation, so HasNotRead gives true.
			if(context.contextOwner != null) {
				var chunk = context.contextOwner as StoryChunk;
				if(chunk != null) {
					hasRead = chunk.HasReadStitchNamed(stitchName);
				}
			}
			
			return BoolReturnValue(hasRead);
		}
	}

	public class BinaryLogicFunction : LogicFunction
	{	
		static Dictionary<string, Operator> operatorNames;
		Operator op;
		LogicValue value1;
		LogicValue value2;

		public BinaryLogicFunction(string funcName, List<object> parameters)
		{
			op = operatorNames[funcName];
			value1 = LogicValue.CreateWithDefinition(parameters[0]);
			value2 = LogicValue.CreateWithDefinition(parameters[1]);
		}
		
		public override object EvaluateInContext (LogicContext context)
		{	
			// Both operands are evaluated before the operator is checked, so any side effects in
			// them always happen.
			object value1Object = value1.EvaluateInContext(context);
			object value2Object = value2.EvaluateInContext(context);
			
			Int64 num1 = 0;
			Int64 num2 = 0;
			
			// A missing operand is logged and counted as 0.
			if(value1Object == null) {
				Debug.LogError("Argument to binary logic function don't exist");
			} else{
				// Every operand is converted to Int64, so true becomes 1 and arithmetic is
				// integer: Divide on 7 and 2 gives 3, and Mod on -7 and 3 gives -1.
				num1 = Convert.ToInt64(value1Object);
			}
			
			if(value2Object == null) {
				Debug.LogError("Argument to binary logic function don't exist");
			} else {
				num2 = Convert.ToInt64(value2Object);
			}
			
			// Equality compares the converted numbers, so Equals on true and 1 is true.
			if(op == Operator.Equals || op == Operator.NotEquals) {
				bool result = (num1 == num2);
				bool opResult = (op == Operator.NotEquals) ? !result : result;
				return opResult;
			}
			else if(op == Operator.And || op == Operator.Or) {
				// Actually just two kinds of equality (equal to 0, or not)
				bool bool1 = (num1 != 0);
				bool bool2 = (num2 != 0);
				
				if(op == Operator.And) {
					return bool1 && bool2;
				}
				else {
					return bool1 || bool2;
				}
			}
			
			// Comparator
			else if(op == Operator.GreaterThan || op == Operator.GreaterThanOrEqualTo ||
			   op == Operator.LessThan || op == Operator.LessThanOrEqualTo) {
				if(op == Operator.GreaterThan) {
					return num1 > num2;
				}
				else if (op == Operator.GreaterThanOrEqualTo) {
					return num1 >= num2;
				}
				else if (op == Operator.LessThan) {
					return num1 < num2;
				}
				else if (op == Operator.LessThanOrEqualTo) {
					return num1 <= num2;
				}
			}
			
			// Arithmetic
			else {
				// Arithmetic results are Int64, while equality, logic and comparison results are
				// bool.
				if(op == Operator.Add) {
					return num1+num2;
				}
				else if(op == Operator.Subtract) {
					return num1-num2;
				}
				else if(op == Operator.Multiply) {
					return num1*num2;
				}
				else if(op == Operator.Divide) {
					return num1/num2;
				}
				else if(op == Operator.Mod) {
					return num1%num2;
				}
			}
			
			Debug.LogError("Operator not found?");
			return 0;
		}

		enum Operator { And, Or, Equals, NotEquals, GreaterThan, GreaterThanOrEqualTo, LessThan, LessThanOrEqualTo, Add, Subtract, Multiply, Divide, Mod };

		public static bool IsOperatorName(string operatorName)
		{
			return operatorNames.ContainsKey (operatorName);
		}

		
		/// <summary>
		/// Fills the name table before any constructor or IsOperatorName call can read it; these
		/// strings are the function names that definitions must use.
		/// </summary>
		static BinaryLogicFunction() {
			Dictionary<string, Operator> names = new Dictionary<string, Operator>();
			names.Add("And", Operator.And);
			names.Add("Or", Operator.Or);
			names.Add("Equals", Operator.Equals);
			names.Add("NotEquals", Operator.NotEquals);
			names.Add("GreaterThan", Operator.GreaterThan);
			names.Add("GreaterThanOrEqualTo", Operator.GreaterThanOrEqualTo);
			names.Add("LessThan", Operator.LessThan);
			names.Add("LessThanOrEqualTo", Operator.LessThanOrEqualTo);
			names.Add("Add", Operator.Add);
			names.Add("Subtract", Operator.Subtract);
			names.Add("Multiply", Operator.Multiply);
			names.Add("Divide", Operator.Divide);
			names.Add("Mod", Operator.Mod);
			operatorNames = names;
		}
	}

	public abstract class LogicFunction : LogicValue
	{
		protected bool negated;
		protected LogicFunction() {}
		
		public bool BoolReturnValue(bool evaluatedBool)
		{
			if(negated) {
				return !evaluatedBool;
			} else {
				return evaluatedBool;
			}
		}
		
		/// <summary>
		/// Keys are checked in the order get, set, func, then buildingBlock, so a dictionary
		/// holding both get and func becomes a get.
		/// </summary>
		public static LogicFunction CreateFunctionWithDefinition(IDictionary<string,object> dictionary)
		{
			// Convenience code to allow infix math syntax
			if(dictionary.ContainsKey("get")) {
				return new GetVariableLogicFunction(new List<object>{dictionary["get"]});
			} else if(dictionary.ContainsKey("set")) {
				var prms = dictionary["set"] as List<object>;
				return new SetVariableLogicFunction(prms);
			} else {
				// "params" is read with the indexer before either branch, so function and
				// building-block definitions must include it.
				object prms = dictionary["params"];
				if(dictionary.ContainsKey("func")) {
					string funcName = dictionary["func"] as string;
					return CreateFunctionNamed(funcName, prms as List<object>);
				} else {
					string buildingBlockName = dictionary["buildingBlock"] as string;
					return new BuildingBlockFunction(buildingBlockName, prms as Dictionary<string,object>);
				}
			}
		}
		
		public static LogicFunction CreateFunctionNamed(string funcName, List<object> parameters)
		{
			switch(funcName) 
			{
			case "SetVariable":
				return new SetVariableLogicFunction(parameters);
			case "GetVariable":
			case "FlagIsSet":
				return new GetVariableLogicFunction(parameters);
			case "FlagIsNotSet":
				// The object initializer sets negated after construction, and evaluation reads it,
				// so the inverse test needs no separate class.
				return new GetVariableLogicFunction(parameters) { negated = true };
			case "SetFlag":
			case "UnsetFlag":
				// Flags are ordinary variables set to true or false.
				return new SetVariableLogicFunction(new List<object>() {
					parameters[0],
					(funcName == "SetFlag")?true:false
				});
			case "HasRead":
				return new HasReadLogicFunction(parameters);
			case "HasNotRead":
				return new HasReadLogicFunction(parameters) { negated = true };

			case "Increment":
				return new IncrementLogicFunction(parameters, 1);
			case "Decrement":
				return new IncrementLogicFunction(parameters, -1);
			case "Not":
				return new NotLogicFunction(parameters);
			case "Log10":
				return new Log10LogicFunction(parameters);
			default:
				// Any name not matched above is tried as a binary operator before it is rejected.
				if(BinaryLogicFunction.IsOperatorName (funcName)) {
					return new BinaryLogicFunction(funcName, parameters);
				}
				break;
			}
			
			Debug.LogError("LogicFunction not recognised: " + funcName);
			// Unknown names are logged and give null rather than throwing.
			return null;
		}
		

		
		public static bool DictionaryContainsFunction(Dictionary<string, object> dictionary)
		{
			// Checks the same four keys that CreateFunctionWithDefinition dispatches on, so
			// callers can tell whether that factory applies.
			return dictionary.ContainsKey("func") || dictionary.ContainsKey("buildingBlock") ||
				dictionary.ContainsKey("get") || dictionary.ContainsKey("set");
		}
	}

    public class IncrementLogicFunction : LogicFunction
    {
        private LogicValue variableNameValue;
        private int incValue;

        public IncrementLogicFunction(List<object> parameters, int amount)
        {
            variableNameValue = LogicValue.CreateWithDefinition(parameters[0]);
            incValue = amount;
        }
        public override object EvaluateInContext(LogicContext context)
        {
            // Reads through GetVariableAsInt, so a missing variable starts at 0: Increment on an
            // unset "coins" stores and returns 1, kept as an int.
            var _variableName = variableNameValue.EvaluateAsStringInContext(context);
            var currentValue = context.GetVariableAsInt(_variableName);
            currentValue += incValue;
            context.SetVariable(_variableName, currentValue);
            return currentValue;
        }
    }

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
            float floatValue = 0;
            if (_value == null)
            {
                Debug.LogError("Argument to binary logic function don't exist");
            } else 
            {
                floatValue = Utils.Convert.ChangeType<float>(_value);
            }
            // Returns the floor of the base-10 logarithm as an int: 250 gives 2, 1000 gives 3, and
            // 0.5 gives -1.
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
            // The operand goes through EvaluateAsBoolInContext before it is inverted.
            var _value = value.EvaluateAsBoolInContext(context);
            return !_value;
        }
    }

    public class BuildingBlockFunction : LogicFunction
    {
        private string buildingBlockName;
        private Dictionary<string, LogicValue> parameters;
        public BuildingBlockFunction(string buildingBlockName, Dictionary<string, object> parameters)
        {
            this.buildingBlockName = buildingBlockName;
            // Parameter expressions are built once here and evaluated on each call.
            this.parameters = new Dictionary<string, LogicValue>(parameters.Count);
            foreach (KeyValuePair<string, object> kv in parameters)
                this.parameters[kv.Key] = LogicValue.CreateWithDefinition(kv.Value);
        }

        public override object EvaluateInContext (LogicContext context)
        {
            // Arguments are evaluated before the new scope is pushed, so they see the caller's
            // parameters rather than the block's own.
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

            if (context.contextOwner != null)
            {
                StoryChunk context_owner = context.contextOwner as StoryChunk;
                // The owning chunk runs the block with the new scope on top, where a return
                // element writes ReturnValue.
                context_owner.EvaluateBuildingBlock(buildingBlockName);
            }

            // This is read before popping, because the return value lives in the scope about to be
            // removed.
            object returnValue = context.ReturnValue;

            // Close the building block scope
            context.PopBuildingBlockScope();

            return returnValue;
        }
    }
}
