/*
 * Asset holding a rate and optional start and end times, read from the JSON keys startAt and
 * endAt.
 */
using Newtonsoft.Json;
using com.quaretra.project.client.itf;

namespace com.quaretra.project.client.model.asset
{
	public class IntensifyTimeData : IAsset, ITiming
	{
		public short rate;

		[JsonProperty("startAt")] 
		public long? timeStartAt {get;set;}

		[JsonProperty("endAt")] 
		public long? timeEndAt    {get;set;}
	}
}
