/*
 * Profile variant that also carries SIOT zip packaging and reference-path settings.
 */
using CMS.HotPlug.Core.Models;

namespace CMS.HotPlug.Core.Models.Siot
{
    public class SiotProfile : Profile
    {
        public SiotConfig Siot { get; set; }
    }
}
