/*
 * Collects the values of a type's public const fields, including inherited ones. Static readonly
 * fields are left out because they are not literals.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PuzzleCore
{
	public static class ReflectionUtil
	{
		/// <summary>The values of the public constants of a type.</summary>
		public static List<object> GetConstantsValues(Type type)
		{
			var values = new List<object>();
			foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy))
				if (field.IsLiteral && !field.IsInitOnly) values.Add(field.GetRawConstantValue());
			return values;
		}
	}
}
