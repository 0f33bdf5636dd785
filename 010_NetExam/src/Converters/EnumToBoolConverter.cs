namespace Dorleria.Toolkit.WPF.Converters {
	using System;
	using System.Globalization;
	using System.Reflection;
	using System.Windows.Data;
	using Catel;
	using Catel.Reflection;

	/// <summary>
	/// Converter to determine boolean value of enum values. Supports multiple Enum comparison against parameter and NOT conditions prefixed with !
	/// <code>
	/// Same as: value==val1
	/// val1
	/// Same as: value!=val1
	/// !val1
	/// Same as: value==val1 OR value==val2 OR value==val3.
	/// val1|val2|val3
	/// Same as: value!=val1 AND value!=val2 AND value!=val3.
	/// !val1|val2|val3
	/// </code>
	/// </summary>
	public class EnumToBoolConverter : IValueConverter {
		private readonly char[] SplitChars = new [] {
			'|',
			','
		};

		/// <summary>
		/// Converts to bool based on the enum value. Supports multiple Enum comparison against parameter and NOT conditions prefixed with !
		/// <code>
		/// Same as: value==val1
		/// val1
		/// Same as: value!=val1
		/// !val1
		/// Same as: value==val1 OR value==val2 OR value==val3.
		/// val1|val2|val3
		/// Same as: value!=val1 AND value!=val2 AND value!=val3.
		/// !val1|val2|val3
		/// </code>
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>
		/// true if the condition in the parameter holds for the value; false otherwise
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			// Validate value to ensure proper type
			if(value == null) {
				return false;
			}

			var valueType = value.GetType();

			if(!valueType.IsEnum) {
				return false;
			}

			// Validate parameter to ensure valid parameter
			if(!(parameter is string enumString)) {
				return false;
			}

			if(string.IsNullOrWhiteSpace(enumString)) {
				return false;
			}

			// Determine negative or positive conditional
			bool isInverted = false;

			if(enumString.StartsWith("!")) {
				isInverted = true;

				enumString = enumString.Substring(1);
			}

			// Reflection lookup of Enum<T>.Parse
			var enumType = typeof(Enum<>).MakeGenericType(valueType);
			var bindingFlags = BindingFlags.Public | BindingFlags.Static;
			var parseMethod = enumType.GetMethodEx("Parse", new [] {
				typeof(string),
				typeof(bool)
			}, bindingFlags);

			foreach(var enumSingleName in enumString.Split(SplitChars, StringSplitOptions.RemoveEmptyEntries)) {
				object[] args = new object[]{
					enumSingleName, 
					true  // ignoreCase
				};

				try {
					if(parseMethod != null) {
						var val = parseMethod.Invoke(null, args);

						if(value.Equals(val)) {
							return isInverted == false;
						}
					}
				} catch(Exception) {
					// Ignore parse error
				}
			}

			return isInverted;
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <exception cref="System.NotImplementedException"></exception>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			throw new NotImplementedException();
		}
	}
}
