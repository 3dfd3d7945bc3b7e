/*
 * An attribute for classes or structs; NanoLog uses its Tag when the sender does not supply a tag
 * itself.
 */
using System;

[AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct)]
public class NanoLogTag : Attribute
{
	public NanoLogTag(string tag)
	{
		Tag = tag;
	}
	
	public string Tag { get; set; }
}
