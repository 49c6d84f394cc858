/*
 * Helpers for chaining byte-list appends, formatting amounts and reading enum attributes. The
 * List<byte> methods change the list in place and return that same list, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace zaltelin.Fiscalization.PosnetOnline.Extensions
{
	public static class Extensions
	{
		public static List<byte> AddByte(this List<byte> list, byte item)
		{
			list.Add(item);
			return list;
		}

		public static List<byte> AddBytes(this List<byte> list, IEnumerable<byte> collection)
		{
			list.AddRange(collection);
			return list;
		}

		public static List<byte> AddTab(this List<byte> list)
		{
			list.Add(9);
			return list;
		}

		public static string AddLFByte(this string value)
		{
			return value + Encoding.UTF8.GetString(new byte[]
			{
				ConstFlags.LF
			});
		}

		/// <summary>
		/// Scales by 100 and truncates toward zero in the long cast, so 12.345 gives "1234". This
		/// overload reads .Value, so it needs a non-null input.
		/// </summary>
		public static string GetPrintValue(this decimal? value)
		{
			decimal? result = value * 100m;
			return ((long)result.Value).ToString();
		}

		public static string GetPrintValue(this decimal value)
		{
			return ((long)(value * 100m)).ToString();
		}

		public static string GetDescription(this Enum value)
		{
			return GetAttribute<DescriptionAttribute>(value)?.Description ?? string.Empty;
		}

		public static T GetAttribute<T>(this Enum value) where T : Attribute
		{
			// This is null when value is null or when ToString names no declared field, such as a
			// number outside the enum's members. In that case default(T) is returned.
			MemberInfo memberInfo = value?.GetType()?.GetField(value.ToString());
			if (memberInfo == null)
			{
				return default(T);
			}
			Attribute[] customAttributes = Attribute.GetCustomAttributes(memberInfo, typeof(T));
			return customAttributes.FirstOrDefault((Attribute x) => (x.TypeId as Type).Equals(typeof(T))) as T;
		}
	}
}
