/*
 * Immutable value types that hold the result of a login: the token, its UTC expiry, the user's
 * identity, a tracking id, and the nested user record.
 */
using System;

namespace Fidelity.Authentication
{
    public struct AuthenticationData
    {
        public readonly string token;
        public readonly DateTime validUntil;
        public readonly UserData userData;
        public readonly string trackingId;

        public AuthenticationData(string token, DateTime validUntil, UserData userData, string trackingId)
        {
            this.token = token;
            this.validUntil = validUntil;
            this.userData = userData;
            this.trackingId = trackingId;
        }

        /// <summary>
        /// Only the token and the expiry are printed; the user data and the tracking id are left
        /// out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("token: {0}, validUntil: {1}", token, validUntil);
        }
    }

    public struct UserData
    {
        public readonly string userId;
        public readonly string displayName;

        public UserData(string userId, string displayName)
        {
            this.userId = userId;
            this.displayName = displayName;
        }
    }
}
