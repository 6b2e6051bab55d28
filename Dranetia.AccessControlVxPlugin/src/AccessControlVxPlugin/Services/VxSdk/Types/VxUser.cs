/*
 * A read-only wrapper over an SDK User. ESerUser builds its display name from Name, FirstName and
 * LastName, and its UPN from Name and Domain.
 */
using VxSdkNet;

namespace Dranetia.AccessControlVxPlugin.Services.VxSdk.Types
{
    public class VxUser
    {
        private User _user;

        public string Name
        {
            get
            {
                return _user.Name;
            }
        }
        public string FirstName
        {
            get
            {
                return _user.FirstName;
            }
        }
        public string LastName
        {
            get
            {
                return _user.LastName;
            }
        }
        public string Domain
        {
            get
            {
                return _user.Domain;
            }
        }
        
        /// <summary>
        /// The user is stored without a null check, so property reads throw if it is null.
        /// </summary>
        public VxUser(User user)
        {
            _user = user;
        }
    }
   
}
