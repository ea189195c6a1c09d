/*
 * Enum with two values, BaseClass and SubClass, numbered 0 and 1.
 */
namespace RenleRa.Json.Examples
{
   public enum JNObjectType
   {
      BaseClass,
      SubClass,
   };
}
