/*
 * Registers the server's services with Autofac as single instances and uses configuration to pick
 * which exchange backs ICryptoService. Each exchange service is registered once with several
 * exposed types, so resolving it by concrete type, as IMarketDataProvider or through
 * ICryptoService yields the same object. AutoMapper's configuration and mapper are also built
 * once.
 */
using AutoMapper;
using Autofac;
using BusinessLogic;
using BusinessObjects;
using DallaVik.CryptoExchanges;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace DallaVik
{
	public class MainServerModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterInstance(QuartzServer.Server);

			builder.RegisterType<AlertService>()
				.As<IAlertService>()
				.SingleInstance();

			builder.RegisterType<BotService>()
				.As<IBotService>()
				.SingleInstance();

			// Exposed both as itself and as one of several IMarketDataProvider registrations, and
			// both share this one instance.
			builder.RegisterType<KuCoinService>()
				.AsSelf()
				.As<IMarketDataProvider>()
				.SingleInstance();

			builder.RegisterType<HyperliquidMarketDataService>()
				.AsSelf()
				.As<IMarketDataProvider>()
				.SingleInstance();

			builder.RegisterType<HyperliquidService>()
				.AsSelf()
				.SingleInstance();

			builder.RegisterType<CoinbaseMarketDataService>()
				.AsSelf()
				.As<IMarketDataProvider>()
				.SingleInstance();

			builder.RegisterType<CoinbaseService>()
				.AsSelf()
				.SingleInstance();

			builder.RegisterType<GateioMarketDataService>()
				.AsSelf()
				.As<IMarketDataProvider>()
				.SingleInstance();

			builder.RegisterType<GateioService>()
				.AsSelf()
				.SingleInstance();

			// The source name is matched case-insensitively and defaults to Hyperliquid when
			// unset; for example "coinbase" selects CoinbaseService, while an unmatched name such
			// as "Binance" falls back to KuCoinService.
			builder.Register<ICryptoService>(ctx => (ctx.Resolve<XTradeConfig>().PrimaryCryptoSource ?? "Hyperliquid") switch
			{
				var source when string.Equals(source, "Hyperliquid", System.StringComparison.OrdinalIgnoreCase) => ctx.Resolve<HyperliquidService>(),
				var source when string.Equals(source, "Coinbase", System.StringComparison.OrdinalIgnoreCase) => ctx.Resolve<CoinbaseService>(),
				var source when string.Equals(source, "Gateio", System.StringComparison.OrdinalIgnoreCase) => ctx.Resolve<GateioService>(),
				_ => ctx.Resolve<KuCoinService>()
			})
			.SingleInstance();

			builder.RegisterType<CryptoExchangeRegistry>()
				.As<ICryptoExchangeRegistry>()
				.SingleInstance();

			builder.RegisterType<RemoteCryptoApiClient>()
				.As<IRemoteCryptoApiClient>()
				.SingleInstance();

			builder.RegisterType<MultiSourceCryptoService>()
				.As<IMultiSourceCryptoService>()
				.SingleInstance();

			builder.RegisterType<PositionsManager>()
				.As<ITerminalEvents>()
				.SingleInstance();

			builder.RegisterType<WebLogManager>()
				.As<IWebLog>()
				.SingleInstance();

			// Registered only under a name, so a plain ITerminalEvents resolve still returns
			// PositionsManager; this one needs the "crypto" key.
			builder.RegisterType<CryptoPosManager>()
				.Named<ITerminalEvents>("crypto")
				.SingleInstance();

			RegisterMaps(builder);
		}

		private static void RegisterMaps(ContainerBuilder builder)
		{
			builder.Register(ctx =>
			{
				// Without a registered logger factory, AutoMapper gets the no-op one.
				ILoggerFactory loggerFactory = ctx.ResolveOptional<ILoggerFactory>() ?? NullLoggerFactory.Instance;
				return new MapperConfiguration(cfg =>
				{
					cfg.AddProfile(new MappingProfile());
				}, loggerFactory);
			}).SingleInstance();

			builder.Register(ctx => ctx.Resolve<MapperConfiguration>().CreateMapper())
				.As<IMapper>()
				.SingleInstance();
		}
	}
}
