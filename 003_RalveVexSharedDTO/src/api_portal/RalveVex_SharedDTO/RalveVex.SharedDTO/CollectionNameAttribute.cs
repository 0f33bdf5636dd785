/*
 * Defines an attribute that attaches a collection name to a class. It also provides a helper that
 * reads that name back from a type through reflection.
 */
using System;
using System.Linq;

namespace RalveVex.SharedDTO
{
	public class CollectionNameAttribute : Attribute
	{
		public string CollectionName { get; }

		public CollectionNameAttribute(string collectionName)
		{
			CollectionName = collectionName;
		}
	}

	public static class AttributeUtil
	{
		public static string GetCollectionName(Type t)
		{
			// Inherited attributes are included. When the type carries no such attribute,
			// FirstOrDefault yields null and the method returns null.
			return (t.GetCustomAttributes(typeof(CollectionNameAttribute), true).FirstOrDefault() as CollectionNameAttribute)?.CollectionName;
		}
	}
}
