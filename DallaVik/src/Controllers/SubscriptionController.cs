/*
 * Answers plan, feature and usage-limit questions for the current user through IFeatureService,
 * and lists every plan from the static PlanLimits tables. The class requires Bearer
 * authentication, except GetPlans, which is anonymous. GetStatus and GetAvailableFeatures catch
 * any exception, log it and still reply 200 with defaults. CheckFeature and CheckLimit have no
 * such handler, so their errors propagate.
 */
using Autofac;
using BusinessLogic.Features;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace DallaVik.Controllers
{
    /// <summary>
    /// Endpoints for subscription and billing management
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class SubscriptionController : BaseController
    {
        /// <summary>
        /// Set in the constructor; ASP.NET Core creates a controller per request, so this is
        /// resolved once per request.
        /// </summary>
        private readonly IFeatureService _featureService;

        public SubscriptionController()
        {
            _featureService = Program.Container.Resolve<IFeatureService>();
        }

        /// <summary>
        /// Gets the current user's plan status.
        /// </summary>
        [HttpGet]
        [Route("status")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<PlanStatus>> GetStatus()
        {
            // Failures are converted into a default status, so clients always get a usable plan
            // object.
            try
            {
                var status = await _featureService.GetPlanStatusAsync();
                return Ok(status);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error getting plan status");
                // The response is 200 with PlanStatus.CreateDefault, so a caller cannot tell an
                // error from a genuine default plan except through the log.
                return Ok(PlanStatus.CreateDefault());
            }
        }

        /// <summary>
        /// Gets all available plans with their features and prices.
        /// </summary>
        [HttpGet]
        [Route("plans")]
        [AllowAnonymous]
        [ProducesResponseType(200)]
        public ActionResult<List<PlanInfo>> GetPlans()
        {
            // Builds one entry per PlanType member, in the order Enum.GetValues returns them,
            // which is sorted by underlying value.
            var plans = new List<PlanInfo>();

            foreach (PlanType planType in Enum.GetValues(typeof(PlanType)))
            {
                var config = PlanLimits.GetConfig(planType);
                // A plan with no PlanFeatures entry gets an empty feature list instead of an
                // exception.
                var features = PlanLimits.PlanFeatures.TryGetValue(planType, out var f)
                    ? f.Select(x => x.ToString()).ToList()
                    : new List<string>();

                plans.Add(new PlanInfo
                {
                    PlanType = planType,
                    Name = planType.ToString(),
                    Category = PlanLimits.GetCategoryForPlan(planType).ToString(),
                    MonthlyPrice = config.MonthlyPrice,
                    YearlyPrice = config.YearlyPrice,
                    LifetimePrice = config.LifetimePrice,
                    ListMonthlyPrice = config.ListMonthlyPrice,
                    ListYearlyPrice = config.ListYearlyPrice,
                    MaxTerminals = config.MaxTerminals,
                    MaxWallets = config.MaxWallets,
                    MaxAlerts = config.MaxAlerts,
                    MaxApiCallsPerDay = config.MaxApiCallsPerDay,
                    HasCryptoModule = config.HasCryptoModule,
                    HasAdvancedAlerts = config.HasAdvancedAlerts,
                    HasApiAccess = config.HasApiAccess,
                    HasExportData = config.HasExportData,
                    HasBacktesting = config.HasBacktesting,
                    HasMultiUser = config.HasMultiUser,
                    HasPrioritySupport = config.HasPrioritySupport,
                    Features = features
                });
            }

            // Depends only on static PlanLimits data, not on the caller, which is why anonymous
            // access works.
            return Ok(plans);
        }

        /// <summary>
        /// Checks if the current user has access to a specific feature.
        /// </summary>
        [HttpGet]
        [Route("feature/{featureName}")]
        [ProducesResponseType(200)]
        public ActionResult<FeatureCheckResult> CheckFeature(string featureName)
        {
            // Parsing ignores case, so "basicdashboard" matches BasicDashboard. A name that does
            // not parse returns 200 with HasAccess false rather than an error status.
            if (!Enum.TryParse<Feature>(featureName, true, out var feature))
            {
                return Ok(new FeatureCheckResult
                {
                    HasAccess = false,
                    Feature = featureName
                });
            }

            // Feature echoes the caller's spelling, not the canonical enum name.
            return Ok(new FeatureCheckResult
            {
                HasAccess = _featureService.HasFeature(feature),
                Feature = featureName
            });
        }

        /// <summary>
        /// Checks the current usage against limits for a metric.
        /// </summary>
        [HttpGet]
        [Route("limit/{metricType}")]
        [ProducesResponseType(200)]
        public async Task<ActionResult<LimitCheckResult>> CheckLimit(string metricType)
        {
            // Three separate service calls answer for the same metric name, which is passed
            // through unvalidated.
            bool isWithinLimit = await _featureService.IsWithinLimitAsync(metricType);
            int current = await _featureService.GetCurrentUsageAsync(metricType);
            // A limit of -1 is the unlimited sentinel, which sets IsUnlimited below.
            int limit = _featureService.GetLimit(metricType);

            return Ok(new LimitCheckResult
            {
                MetricType = metricType,
                IsWithinLimit = isWithinLimit,
                CurrentUsage = current,
                Limit = limit,
                IsUnlimited = limit == -1
            });
        }

        /// <summary>
        /// Gets the list of features available for the current user.
        /// </summary>
        [HttpGet]
        [Route("features")]
        [ProducesResponseType(200)]
        public ActionResult<List<string>> GetAvailableFeatures()
        {
            // Any exception falls back to DefaultFeatures with status 200, so the client always
            // receives some feature list.
            try
            {
                var features = _featureService.GetAvailableFeatures();
                return Ok(features.Select(f => f.ToString()).ToList());
            }
            catch (Exception ex)
            {
                log.Error(ex, "Error getting available features");
                return Ok(DefaultFeatures);
            }
        }

        /// <summary>
        /// A static list shared by all requests, returned as the fallback when the feature service
        /// throws.
        /// </summary>
        private static readonly List<string> DefaultFeatures = new()
        {
            "BasicDashboard",
            "BasicWallets",
            "BasicRates"
        };
    }
}
