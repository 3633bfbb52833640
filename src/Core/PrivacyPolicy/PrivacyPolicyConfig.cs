/*
 * Serializable shapes holding a versioned agreement link and a string-to-string agreement
 * localization map.
 */
using System;
using System.Collections.Generic;

namespace Core.PrivacyPolicy
{
    [Serializable]
    public class PrivacyPolicyConfig
    {
        public int Version { get; set; }

        public string AgreementLink { get; set; }
    }

    [Serializable]
    public class AgreementConfig
    {
        public Dictionary<string, string> AgreementLocalizations { get; set; }
    }
}
