/*
 * Holds social providers keyed by string after InitializeProviders, and fetches or enriches social
 * data for an email sender. GetSocialData also takes a Guid operation id.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects.Social;

namespace SolvaTra.Common.Interfaces
{
    public interface ISocialProviderManager
    {
        IDictionary<string, ISocialProvider> SocialProviders { get; }
        void InitializeProviders(IEnumerable<ISocialProvider> socialProviders);
        void GetSocialData(SolvaTraEmailSender sender, Guid operationId);
        void EnrichSocialData(SolvaTraEmailSender sender);
    }
}
