namespace eBuzz.CommonLibrary
{
    public class WAEnums
    {
        /// <summary>
        /// Channel ids as stored in the channel master.
        /// </summary>
        public enum WAChannelList
        {
            BULK_SMS = 3
        }
    }
}
