using System;
using System.ComponentModel;
using System.Linq;

namespace Assets.Packages.Utilities.Extensions {
  public static class EnumExtension {
    public static T GetAttribute<T>(this Enum enumMember) where T : Attribute {
      var t = enumMember.GetType();
      // A combined flags value or an undefined value gives no matching field, so f is null and
      // so is a.
      var f = t.GetField(enumMember.ToString());
      var a = f?.GetCustomAttributes(typeof(T), true).FirstOrDefault();
      if (null == a) {
        // This throws rather than returning null, so members without the attribute fail loudly.
        throw new InvalidEnumArgumentException($"{enumMember} doesn't have attribute of type {typeof(T).Name}");
      }
      return (T)a;
    }

    public static string GetDescription(this Enum e) {
      return e.GetAttribute<DescriptionAttribute>().Description;
    }
  }
}
