// Replacement for the BitCode platform library: NgpProfile, a local account identified by its gamer profile id.
using BitCode.Users;

namespace BitCode.Platform.NGP
{
    public class NgpProfile : ILocalAccount
    {
        public NgpProfile(string gamerProfileId)
        {
            GamerProfileId = gamerProfileId;
        }

        public string GamerProfileId { get; }

        public string Id => GamerProfileId;
    }
}
