/*
 * Base class for share providers: Auth passes each one its credentials through setOAuth, and
 * available is true only when both access_token and openid are non-empty.
 */
using DorreTor.Module;

namespace DorreTor.OAuth
{
    public abstract class ISend
    {
        protected UserOAuth mAuth;
        protected int mIcon;

        public abstract int SumMaxWordWithUrl(string url);

        public void setOAuth(UserOAuth auth)
        {
            mAuth = auth;
        }

        public bool available()
        {
            return mAuth != null && !string.IsNullOrEmpty(mAuth.access_token) && !string.IsNullOrEmpty(mAuth.openid);
        }

        public abstract string getIcon();

        public abstract string getKey();
    }
}
