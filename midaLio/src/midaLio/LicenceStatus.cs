/*
 * Possible results of a licence check; default(LicenceStatus) is Valid.
 */
namespace midaLio
{
   internal enum LicenceStatus
   {
      Valid,
      LicenceInvalid,
      BadApiKey,
      InvalidProduct,
      LicenceExpired,
      LicenceRevoked,
      NoContact
   }
}
