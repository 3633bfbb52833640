using System;
using System.Collections.Generic;

namespace GALMEZA.CrossPromo
{
    [Serializable]
    public sealed class BannersConfig
    {
        public int Version { get; set; }
        public int Application_ID { get; set; }
        public List<BannerInfo> Banners { get; set; }
    }
}
