using System.Collections.Generic;

namespace midaLio
{
   /// <summary>
   /// Shared static lookup; the field is never initialised here, so it stays null until assigned
   /// elsewhere. The codes are those of the ResponseStatus members of the same meaning.
   /// </summary>
   internal sealed class StatusCodes
   {
      internal static Dictionary<string, int> NameToCode;

      internal const int Success = (int) ResponseStatus.Success;
      internal const int Fail = (int) ResponseStatus.Fail;
      internal const int NullId = (int) ResponseStatus.InvalidId;
      internal const int MaxAttemptsReached = (int) ResponseStatus.MaxAttemptsReached;
      internal const int Trial = (int) ResponseStatus.InvalidLicence;
   }
}
