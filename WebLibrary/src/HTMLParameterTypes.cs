using System;

namespace WebLibrary{
/// <summary>
/// Supports the parameter choosing System type for the HTMLParameterTypes object
/// </summary>
public abstract class HTMLParameterTypes{
	/// <summary>
	/// An array of parameter names that are resolvable to Type 'double'
	/// </summary>
	public static string[] DoubleParameters = new String[0];
	/// <summary>
	/// An array of parameter names that are resolvable to Type 'int'
	/// </summary>
	public static string[] IntegerParameters = new String[0];
}}
