/*
 * Result codes for remote server replies, which the options screen checks against Ok.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Model
{
    [Serializable]
    public enum ServerResponseCode
    {
        Ok,
        BadRequest,
        BadArgumentFormat,
        NeedMailConfirm,
        InvalidPassword,
        UnknownEmail,
        ExistingEmail,
        DatabaseException,
        UnexpectedError,
        NotAllowedDomain,
        InvalidReferral,
        CredentialException,
        /// <summary>
        /// These two have explicit negative values, so they never clash with the implicit codes 0
        /// (Ok) through 11 (CredentialException) above.
        /// </summary>
        SendingDataError = -1,
        NullResponse = -2
    }
}
