/*
 * Extends string collections with an add that silently skips null or empty strings.
 */
using System.Collections.Generic;

namespace NetExam.Extensions
{
	public static class ExistingStringAdditionExtension
	{
		public static void AddExistingString(this ICollection<string> target, string item)
		{
			if (string.IsNullOrEmpty(item))
			{
				return;
			}

			target.Add(item);
		}
	}
}
