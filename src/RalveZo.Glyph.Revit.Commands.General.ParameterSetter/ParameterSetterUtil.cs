/*
 * Sets a view parameter from user text and returns success or failure, putting the reason in
 * errorMessage. The checks run in a fixed order: the view, the parameter lookup by name, a list of
 * blocked parameter ids, empty input and read-only state. After that the text is converted
 * according to the parameter's storage type. Integer parameters take either a view-scale text, one
 * of three named levels, or YES/NO. Double parameters are parsed as numbers, and string parameters
 * are set as given. None and ElementId storage types are refused.
 */
using Autodesk.Revit.DB;
using RalveZo.Revit.Elements;
using System;
using System.Collections.Generic;

namespace RalveZo.Glyph.Revit.Commands.General.ParameterSetter
{
	using Convert = System.Convert;

	public class ParameterSetterUtil
	{
		/// <summary>
		/// Parameters whose element ids appear here are refused, and the message points the user to
		/// the UI setting instead.
		/// </summary>
		private static List<int> listOfSettingsParameterInTheUI = new List<int> { -1007401, -1007400, -1002051, -1002052, -1002050, -1005176, -1005112, -1012202 };

		public static bool SetParameter(View view, string parameterName, string input, out string errorMessage)
		{
			errorMessage = string.Empty;
			if (view == null)
			{
				errorMessage = "View is invalid.";
				return false;
			}
			Parameter parameter = view.LookupParameter(parameterName);
			if (parameter == null)
			{
				errorMessage = "Parameter is invalid.";
				return false;
			}
			if (ParameterSetterUtil.listOfSettingsParameterInTheUI.Contains(parameter.Id.GetElementIdInteger()))
			{
				errorMessage = parameterName + " cannot be set. Use the setting displayed in the UI instead.";
				return false;
			}
			if (input == null || input.Equals(""))
			{
				errorMessage = "Parameter input is empty or null.";
				return false;
			}
			if (parameter.IsReadOnly)
			{
				errorMessage = "Parameter is read-only";
				return false;
			}
			bool result = false;
			StorageType storageType = parameter.StorageType;
			switch (storageType)
			{
				case StorageType.None:
					errorMessage = "StorageType is none.";
					return false;
				case StorageType.Integer:
					if (parameter.Id.GetElementIdInteger().Equals(-1005151) || parameter.Id.GetElementIdInteger().Equals(-1005152))
					{
						// Input for these two ids is treated as a view-scale label and converted
						// to its integer scale value.
						int num = ParameterSetterUtil.FindViewScaleInteger(input);
						if (num.Equals(-1))
						{
							errorMessage = "View Scale could not be found.";
							return false;
						}
						return parameter.Set(num);
					}
					if (parameter.Id.GetElementIdInteger().Equals(-1011002))
					{
						// The match is exact and case-sensitive: "Coarse" gives 1 and "Medium"
						// gives 2; any other text, including "coarse", gives 3.
						int value2 = ((!input.Equals("Coarse")) ? (input.Equals("Medium") ? 2 : 3) : 1);
						return parameter.Set(value2);
					}
					if (!input.ToUpper().Equals("NO") && !input.ToUpper().Equals("YES"))
					{
						errorMessage = "Parameter value is not either YES or NO.";
						return false;
					}
					// The comparison is case-insensitive, so "no" gives 0 and "Yes" gives 1.
					int value = ((!input.ToUpper().Equals("NO")) ? 1 : 0);
					result = parameter.Set(value);
					return result;
				case StorageType.Double:
					{
						double value3;
						// Parsing uses the current culture, and the number is passed to Set
						// unchanged.
						if (!double.TryParse(input, out value3))
						{
							errorMessage = "Parameter value is not a number.";
							return false;
						}
						result = parameter.Set(value3);
						return result;
					}
				case StorageType.String:
					result = ((input != null) && parameter.Set(input));
					return result;
				case StorageType.ElementId:
					errorMessage = "StorageType is elementId.";
					// result is still false here, so ElementId parameters always fail, with this
					// message.
					return result;
				default:
					return false;
			}
		}

		/// <summary>
		/// Strips inch quote marks and compares the result with fixed imperial scale labels,
		/// returning the scale denominator. For example, ` 1/4" = 1'-0"` becomes ` 1/4 1'-0` and
		/// returns 48. Labels such as ` 1 : 100` return 100. Unmatched text returns -1, but text
		/// after " 1 : " that is not an integer makes Convert.ToInt32 throw.
		/// </summary>
		private static int FindViewScaleInteger(string input)
		{
			// The order matters: `" =` is removed before the lone quote, so the space-separated
			// label forms checked below can match.
			input = input.Replace("\" =", "");
			input = input.Replace("\" ", "");
			input = input.Replace("\"", "");
			if (input.Equals(" 12 1'-0"))
			{
				return 1;
			}
			if (input.Equals(" 6 1'-0"))
			{
				return 2;
			}
			if (input.Equals(" 3 1'-0"))
			{
				return 4;
			}
			if (input.Equals(" 1 1/2 1'-0"))
			{
				return 8;
			}
			if (input.Equals(" 1 1'-0"))
			{
				return 12;
			}
			if (input.Equals(" 3/4 1'-0"))
			{
				return 16;
			}
			if (input.Equals(" 1/2 1'-0"))
			{
				return 24;
			}
			if (input.Equals(" 3/8 1'-0"))
			{
				return 32;
			}
			if (input.Equals(" 1/4 1'-0"))
			{
				return 48;
			}
			if (input.Equals(" 3/16 1'-0"))
			{
				return 64;
			}
			if (input.Equals(" 1/8 1'-0"))
			{
				return 96;
			}
			if (input.Equals(" 1 10'-0"))
			{
				return 120;
			}
			if (input.Equals(" 3/32 1'-0"))
			{
				return 128;
			}
			if (input.Equals(" 1/16 1'-0"))
			{
				return 192;
			}
			if (input.Equals(" 1 20'-0"))
			{
				return 240;
			}
			if (input.Equals(" 3/64 1'-0"))
			{
				return 256;
			}
			if (input.Equals(" 1 30'-0"))
			{
				return 360;
			}
			if (input.Equals(" 1/32 1'-0"))
			{
				return 384;
			}
			if (input.Equals(" 1 40'-0"))
			{
				return 480;
			}
			if (input.Equals(" 1 50'-0"))
			{
				return 600;
			}
			if (input.Equals(" 1/64 1'-0"))
			{
				return 768;
			}
			if (input.Contains(" 1 : "))
			{
				string s = input.Replace(" 1 : ", "");
				int num = Convert.ToInt32(s);
				return num;
			}
			return -1;
		}
	}
}
