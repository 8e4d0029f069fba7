/*
 * Answers a request for the current application settings. It reads the five database values and
 * the two API values from the pending config, replacing missing ones with empty strings. It packs
 * them together with a flag that tells whether any of these values differ from the applied config.
 * Both configs are resolved when the handler is constructed. The password and token are sent back
 * as stored.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Transport.Packing;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.VelroNex.WorkerService.MessageHandling.Api;
using Gartenia.Util;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Config;

public class CurrentApplicationConfigRequestHandler : IEnvelopeHandler
{
    private readonly JsonMessagePacker messagePacker = new JsonMessagePacker();
    private readonly IPendingConfig pendingConfig = ServiceResolver.ResolveRequired<IPendingConfig>();
    private readonly IAppliedConfig appliedConfig = ServiceResolver.ResolveRequired<IAppliedConfig>();

    public bool CanHandleMessage(Envelope envelope)
    {
        return envelope.Contains<CurrentApplicationConfigRequest>();
    }

    // Handle thu given message envelope, returns a response envelope (or null) and an iindication if the communication should be terminated afterwards.
    public EnvelopeHandlingResult Handle(Envelope envelope)
    {
        // The values shown come from the pending config; the applied config is only used for the
        // PendingConfigChanges comparison.
        var responseMessage = new CurrentApplicationConfigResponse
        {
            DatabaseConfig = new DatabaseConfigMessage
            {
                DbDataSourceName = pendingConfig.GetConfigValue<string>("DbDataSourceName") ?? "",
                DbUsername =       pendingConfig.GetConfigValue<string>("DbUsername")       ?? "",
                DbPassword =       pendingConfig.GetConfigValue<string>("DbPassword")       ?? "",
                DbDatabaseName =   pendingConfig.GetConfigValue<string>("DbDatabaseName")   ?? "",
                DbPrincipalName =  pendingConfig.GetConfigValue<string>("DbPrincipalName")  ?? "",
            },
            ApiConfig = new ApiConfigMessage
            {
                ApiBaseUrl = pendingConfig.GetConfigValue<string>("ApiBaseUrl") ?? "",
                ApiToken =   pendingConfig.GetConfigValue<string>("ApiToken") ?? ""
            },
            PendingConfigChanges = AreDifferent(pendingConfig, appliedConfig)
        };

        var packedData = messagePacker.Pack(responseMessage);
        var responseEnvelope = Envelope.WithMessage<CurrentApplicationConfigResponse>(packedData);
        return new EnvelopeHandlingResult().Containing(responseEnvelope);
    }

    /// <summary>
    /// Compares the seven keys one by one and returns true at the first difference. A missing value
    /// in either config counts as an empty string, so a key absent on one side and empty on the
    /// other counts as equal. For example, pending ApiToken "x" against applied null compares "x"
    /// with "" and returns true.
    /// </summary>
    private static bool AreDifferent(IPendingConfig pendingConfig, IAppliedConfig appliedConfig)
    {
        // These keys must match the ones read in Handle; a key read there but missing here would
        // never set PendingConfigChanges.
        string[] configKeys =
        [
            "DbDataSourceName",
            "DbUsername",
            "DbPassword",
            "DbDatabaseName",
            "DbPrincipalName",
            "ApiBaseUrl",
            "ApiToken"
        ];

        foreach (var key in configKeys)
        {
            var appliedConfigValue = appliedConfig.GetConfigValue<string>(key) ?? "";
            var pendingConfigValue = pendingConfig.GetConfigValue<string>(key) ?? "";

            // String inequality in C# is an ordinal, case-sensitive comparison, so "Server" and
            // "server" count as different.
            if(pendingConfigValue != appliedConfigValue) return true;
        }

        return false;
    }
}
