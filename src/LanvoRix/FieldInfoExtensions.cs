/*
 * Exposes FieldInfo.FieldHandle as an extension method used when collecting persistent fields.
 */
using System;
using System.Reflection;

namespace LanvoRix
{
	public static class FieldInfoExtensions
	{
		public static RuntimeFieldHandle GetFieldHandle( this FieldInfo field )
		{
			return field.FieldHandle;
		}
	}
}
