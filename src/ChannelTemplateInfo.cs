/*
 * Carries a channel's template bytes, sender email and template id between callers.
 */
using eBuzz.BaseClassesNStructs;

namespace eBuzz.Common
{
    public class ChannelTemplateInfo
    {
        public byte[] TemplateFormat { get; set; }

        public string SenderEmail { get; set; }

        public int TemplateId { get; set; }
    }
}
