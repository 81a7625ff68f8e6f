/*
 * Result codes for service responses, held as ushort values.
 */
namespace midaLio
{
internal enum ResponseStatus : ushort
{
  /// <summary>
  /// Undefined is zero, so an unset value reads as Undefined; StatusCodes casts these members to
  /// int, so reordering changes its codes.
  /// </summary>
  Undefined,
  Success,
  Fail,
  InvalidLogin,
  InvalidId,
  SessionExpired,
  UnknownCommand,
  NullServiceResponse,
  InvalidHostAddress,
  UnableToCreateHeader,
  InvalidLicence,
  JSONDeserializeError,
  MaxAttemptsReached
}
}
