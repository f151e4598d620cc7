using System;
using System.Threading;
using System.Threading.Tasks;
using BusinessObjects;
using CryptoExchange.Net.Objects.Sockets;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot;
using Kucoin.Net.Objects.Models.Spot.Socket;
using Serilog;

namespace DallaVik
{
	public class KuCoinAlert : AbstractAlert
	{
		private IAlertService _parent;
		/// <summary>
		/// The Interlocked flag lets only one notification go out, even if ticks arrive on several
		/// threads at once.
		/// </summary>
		private int _fired = 0;

		public override string Key => Symbol + "_" + Data;
		public override bool IsSubscribed => Subscription != null;

		public override void Unsubscribe()
		{
			if (Subscription != null)
			{
				Subscription.CloseAsync().GetAwaiter().GetResult();
			}

			Subscription = null;
		}

		public override string ToString()
		{
			string dir = Dir == 0 ? "BUY" : "SELL";
			dir += ".";

			return $"{GetType().Name}_{Typ}_{Symbol}_{Data}_{dir} Price({Price})";
		}

		private KuCoinAlert()
		{
			Retired = false;
		}

		public KuCoinAlert(AlertType typ, string symbol, decimal price, short dir, IAlertService parent, string id)
		{
			Symbol = symbol;
			Price = price;
			Dir = dir;
			Typ = typ;
			_parent = parent;
			Name = Symbol + "_" + id;
			Data = id;
			// string.GetHashCode is randomized per process, so this Id differs between runs for
			// the same id.
			Id = id.GetHashCode();
			Retired = false;
		}

		public static KuCoinAlert FromDataAlert(DataAlert dataAlert, IAlertService alertService)
		{
			return new KuCoinAlert
			{
				Name = dataAlert.Name,
				Symbol = dataAlert.Symbol,
				Price = dataAlert.Price,
				Dir = dataAlert.Dir,
				Typ = dataAlert.Typ,
				_parent = alertService,
				Id = dataAlert.Id,
				Data = dataAlert.Id.ToString(),
				Retired = dataAlert.Retired
			};
		}

		public UpdateSubscription? Subscription { get; set; }

		private void DataCheck(decimal bid, decimal ask)
		{
			if (Retired)
				return;

			// Track the live bid price for the portfolio column, regardless of whether the
			// alert fires this tick. The previous tick's bid (0 before the first tick) is kept.
			decimal previousBid = CurrentPrice;
			CurrentPrice = bid;

			decimal alertPrice = Price;
			// Fires when the alert price lies within the bid/ask spread, bounds inclusive, or when
			// the bid passed it since the previous tick. With bid 100 and ask 101, a price of 100.5
			// fires and 99.9 does not, unless the previous bid was below 99.9. Dir changes only the
			// message text.
			if ((alertPrice >= bid && alertPrice <= ask) || (previousBid != 0 && (previousBid < alertPrice) != (bid < alertPrice)))
			{
				string dir = Dir == 0 ? "BUY" : "SELL";
				dir += ".";

				string msg = $"KuCoin {Typ.ToString()} {dir} {Key} crossed: {Price}.";

				if (_parent != null && Interlocked.Exchange(ref _fired, 1) == 0)
				{
					// Set before the notification runs, so later ticks return at the top of
					// DataCheck.
					Retired = true;
					_ = NotifyAndUnsubscribeAsync(msg);
				}
			}
		}

		/// <summary>Sends the Telegram notification, then unsubscribes this alert.</summary>
		private async Task NotifyAndUnsubscribeAsync(string message)
		{
			// Get off the KuCoin websocket receive path so the callback returns immediately; the awaited
			// unsubscribe below would otherwise block the connection's message loop.
			await Task.Yield();
			try
			{
				await _parent.SendTelegramMessageAsync(message);
				await _parent.Unsubscribe(this, full: true);
			}
			catch (Exception e)
			{
				Log.Error(e, "KuCoin alert {Key}: notify/unsubscribe failed", Key);
			}
		}

		// spot
		public void OnDataCheckSpot(DataEvent<KucoinStreamTick> ticker)
		{
			if (ticker.Data == null)
			{
				return;
			}

			decimal? bid = ticker.Data.BestBidPrice;
			decimal? ask = ticker.Data.BestAskPrice;

			if (bid != null && ask != null)
			{
				DataCheck(bid.Value, ask.Value);
			}
		}

		// futures
		public void OnDataCheckFutures(DataEvent<KucoinStreamFuturesTick> ticker)
		{
			if (ticker.Data == null)
			{
				return;
			}

			decimal bid = ticker.Data.BestBidPrice;
			decimal ask = ticker.Data.BestAskPrice;

			DataCheck(bid, ask);
		}

		/// <summary>
		/// Range form of the check for the futures mark & index stream: the min and max of the two prices.
		/// </summary>
		public void OnDataCheckFuturesMarkPrice(DataEvent<KucoinStreamFuturesMarkIndexPrice> ticker)
		{
			if (ticker.Data == null)
			{
				return;
			}

			// Mark 101 and index 100 give the range 100..101, which is checked like a bid/ask
			// pair.
			decimal low = Math.Min(ticker.Data.MarkPrice, ticker.Data.IndexPrice);
			decimal high = Math.Max(ticker.Data.MarkPrice, ticker.Data.IndexPrice);

			DataCheck(low, high);
		}
	}
}
