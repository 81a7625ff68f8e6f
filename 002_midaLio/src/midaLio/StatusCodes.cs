using System.Collections.Generic;

namespace midaLio
{
   /// <summary>
   /// Shared static lookup; the field is never initialised here, so it stays null until assigned
   /// elsewhere.
   /// </summary>
   internal sealed class StatusCodes
   {
      internal static Dictionary<string, int> NameToCode;
   }
}
