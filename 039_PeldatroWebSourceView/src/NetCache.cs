using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

namespace Peldatro.WebSourceView
{
	
	public class NetCacheItem
	{
		/// <summary>
		/// запрос
		/// </summary>
		public string Request { get; private set; }
		/// <summary>
		/// ответ на запрос
		/// </summary>
		public string Response { get; private set; }
		/// <summary>
		/// время формирования ответа
		/// </summary>
		public DateTime ResponseDateTime { get; private set; }
		/// <summary>
		/// структурированный вариант ответа на запрос
		/// </summary>
		public Hashtable BodyLines { get; private set; }
		
		/// <summary>
		/// время создания элемента в кэше
		/// </summary>
		public DateTime CreateDateTime { get; private set; }
		
		/// <summary>
		/// состояние элемента
		/// </summary>
		public NetCacheItemState State { get; private set; }
		
		/// <summary>
		/// Starts in Requesting state; ResponseDateTime stays at its default until a response is
		/// registered.
		/// </summary>
		public NetCacheItem(string request)
		{
			this.Request = request;
			this.CreateDateTime = DateTime.Now;
			State = NetCacheItemState.Requesting;
		}
		
		public NetCacheItem(string request, string response)
			:this(request)
		{
			RegisterSuccessResponse(response);
		}

		public NetCacheItem(string request, Hashtable response)
			:this(request)
		{
			RegisterSuccessResponse(response);
		}

		/// <summary>
		/// зарегистрировать положительный ответ на запрос
		/// </summary>
		/// <param name="response">ответ</param>
		public void RegisterSuccessResponse(string response)
		{
			Response = response;
			RegisterSucessResponse();
		}

		/// <summary>
		/// зарегистрировать положительный ответ на запрос
		/// </summary>
		/// <param name="response">ответ</param>
		public void RegisterSuccessResponse(Hashtable response)
		{
			this.BodyLines = response;
			RegisterSucessResponse();
		}
		
		private void RegisterSucessResponse()
		{
			this.ResponseDateTime = DateTime.Now;
			State = NetCacheItemState.SuccessResponse;
		}
		
		/// <summary>
		/// зарегистрировать отрицательный ответ на запрос
		/// </summary>
		public void RegisterFailedResponse()
		{
			// MinValue makes the item fail every lifetime check in Select with a timeout.
			this.ResponseDateTime = DateTime.MinValue;
			State = NetCacheItemState.FailedResponse;
		}
	}
	
	public class NetCache : List<NetCacheItem>
	{
						
		#region Singleton
		
		private static readonly object _InstanceLock = new object();
		private static volatile NetCache _Instance;

		public static NetCache Instance {
			get {
				if (_Instance == null)
				{
					lock (_InstanceLock)
					{
						if (_Instance == null)
						{
							_Instance = new NetCache();
						}
					}
				}

				return _Instance;
			}
		}
		#endregion
		
		#region logging settings

		private static readonly bool NeedLog = false;
		#endregion
		
		/// <summary>
		/// найти в кэше результат выполнения запроса
		/// </summary>
		/// <param name="request">запрос для поиска</param>
		/// <returns>найденный результат выполнения запроса</returns>
		public NetCacheItem Select(string request)
		{
			foreach (var item in this)
			{
				if (item.Request == request)
				{
					return item;
				}
			}
			return null;
		}
		
		
		/// <summary>
		/// найти в кэше актуальный (в пределах заданного интервала от текущего времени) результат выполнения запроса
		/// </summary>
		/// <param name="request">запрос для поиска</param>
		/// <param name="timeout">интервал актуальности запроса</param>
		/// <returns>найденый результат выполнения запроса</returns>
		public NetCacheItem Select(string request, TimeSpan timeout)
		{
			foreach (NetCacheItem item in this)
			{
				// A Requesting or failed item has ResponseDateTime of MinValue or unset, so the
				// span is huge and only a successful response within the timeout is matched.
				TimeSpan timeSpan = DateTime.Now - item.ResponseDateTime;
				if (item.Request == request && timeSpan < timeout)
				{
					return item;
				}
			}
			return null;
		}
		
		/// <summary>
		/// добавить в кэш результат выполнения запроса
		/// </summary>
		/// <param name="item">результат выполнения запроса</param>
		public void Add(NetCacheItem item)
		{
			// Adding replaces any earlier item for the same request, so the list holds at most one
			// item per request.
			lock (this)
			{
				var prev = this.Where(i => i.Request == item.Request).FirstOrDefault();
				if ( prev != null )
				{
					Remove(prev);
				}
				
				base.Add(item);
			}
		}
		
		/// <summary>
		/// очистить кэш
		/// </summary>
		public void Сlear()
		{
			lock (this)
			{
				this.Clear();
			}
		}

		/// <summary>
		/// выбрать однострочный ответ с кэширования 
		/// </summary>
		/// <param name="request">запрос</param>
		/// <param name="requestLifetime">время жизни запроса в кэше в секундах</param>
		/// <returns>однострочный ответ</returns>
		public static Hashtable GetBodyLines(HttpWebRequest request, int requestLifetime)
		{
			var threadID = Thread.CurrentThread.ManagedThreadId;
			
			DateTime start = DateTime.Now;
			// The wait is capped at 30 seconds even when requestLifetime is longer; zero or a
			// negative lifetime skips the loop and returns null at once.
			while ((DateTime.Now-start).TotalSeconds < Math.Min(requestLifetime, 30))
			{
				lock (Instance)
				{
					NetCacheItem item = Instance.Select(request.Address.ToString(), TimeSpan.FromSeconds(requestLifetime));
					
					if(item == null)
					{
						item = Instance.Select(request.Address.ToString());
						if(item == null)
						{
							// The first caller for an address leaves a Requesting placeholder and
							// gets null, so it performs the query itself while later callers poll
							// for its result.
							Instance.Add(new NetCacheItem(request.Address.ToString()));
							return null;
						}
						else
						{
							// A placeholder older than requestLifetime is treated as abandoned, so
							// the caller queries the device itself instead of waiting.
							var timeStamp = DateTime.Now - item.CreateDateTime;
							if (timeStamp.TotalSeconds>requestLifetime)
							{
								return null;
							}
							if (item.State == NetCacheItemState.FailedResponse)
							{
								return null;
							}
						}
					}
					else
					{
						if(item.State==NetCacheItemState.SuccessResponse)
						{
							return item.BodyLines;
						}
						else
						{
							return null;
						}
					}
					
				}
				// The sleep runs outside the lock so the thread that owns the request can register
				// its response meanwhile.
				Thread.Sleep(50);
			}
			return null;
        
        }

						
		/// <summary>
		/// Uses Select without the timeout, so it updates whichever item the waiting threads are
		/// polling.
		/// </summary>
		public static void RegisterSuccessResponse(HttpWebRequest request, Hashtable bodyLines)
		{
			var threadID = Thread.CurrentThread.ManagedThreadId;
			
			NetCacheItem item;
			lock (Instance)
			{
				item = Instance.Select(request.Address.ToString());
			}
			if (item != null)
			{
				item.RegisterSuccessResponse(bodyLines);
			}
		}
		
		public static void RegisterFailedResponse(HttpWebRequest request)
		{
			var threadID = Thread.CurrentThread.ManagedThreadId;
			
			NetCacheItem item;
			lock (Instance)
			{
				item = Instance.Select(request.Address.ToString());
			}
			if (item != null)
			{
				item.RegisterFailedResponse();
			}
		}
		
	}
}
