// Stands in for the AWS Mobile Analytics SDK for Unity (manager, events, Cognito credentials, region endpoints, logging):
// each recorded event is appended as one JSON object {name, attributes, metrics} to
// <persistentDataPath>/analytics_events.jsonl. Also declares the SDK types that the Amazon/ fragments name and AWSSDK.Core lacks.
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Amazon.Unity3D
{
	// A region as AWSSDK.Core's AWSRegion gives it; none set gives no endpoint (nothing here is sent to a region).
	public static class AWSRegionExtensions
	{
		public static RegionEndpoint GetRegionEndpoint(this Amazon.Runtime.AWSRegion region)
		{
			return region == null ? null : region.Region;
		}
	}

	public static class AmazonLogging
	{
		public enum LoggingLevel
		{
			NONE,
			DEBUG
		}

		public static LoggingLevel Level { get; set; }
	}
}

namespace Amazon.CognitoIdentity
{
	public class CognitoAWSCredentials
	{
		public CognitoAWSCredentials(string accountId, string identityPoolId, string unAuthRoleArn, string authRoleArn, RegionEndpoint region)
		{
		}
	}

	public class IdentityChangedArgs : EventArgs
	{
	}
}

namespace Amazon.MobileAnalyticsManager
{
	using Amazon.CognitoIdentity;
	using Amazon.MobileAnalyticsManager.Event;
	using Amazon.Unity3D;

	public class AmazonMobileAnalyticsManager
	{
		static Dictionary<string, AmazonMobileAnalyticsManager> s_instances = new Dictionary<string, AmazonMobileAnalyticsManager>();

		string m_appId;

		public static AmazonMobileAnalyticsManager GetOrCreateInstance(CognitoAWSCredentials credentials, RegionEndpoint region, string appId)
		{
			AmazonMobileAnalyticsManager manager;
			if (!s_instances.TryGetValue(appId ?? string.Empty, out manager))
			{
				manager = new AmazonMobileAnalyticsManager { m_appId = appId };
				s_instances[appId ?? string.Empty] = manager;
			}
			return manager;
		}

		public void ResumeSession()
		{
			RecordEvent(new AmazonMobileAnalyticsEvent("_session.resume"));
		}

		public void PauseSession()
		{
			RecordEvent(new AmazonMobileAnalyticsEvent("_session.pause"));
		}

		public void RecordEvent(AmazonMobileAnalyticsEvent analyticsEvent)
		{
			Dictionary<string, object> record = new Dictionary<string, object>();
			record["name"] = analyticsEvent.EventType;
			record["attributes"] = analyticsEvent.Attributes;
			record["metrics"] = analyticsEvent.Metrics;
			string line = Json.Serialize(record);
			if (AmazonLogging.Level == AmazonLogging.LoggingLevel.DEBUG)
			{
				Debug.Log("AmazonMobileAnalytics " + m_appId + ": " + line);
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics_events.jsonl"), line + "\n");
		}
	}
}

namespace Amazon.MobileAnalyticsManager.Event
{
	public class AmazonMobileAnalyticsEvent
	{
		public AmazonMobileAnalyticsEvent(string eventType)
		{
			EventType = eventType;
		}

		public string EventType { get; private set; }
		internal Dictionary<string, string> Attributes = new Dictionary<string, string>();
		internal Dictionary<string, double> Metrics = new Dictionary<string, double>();

		public void AddAttribute(string name, string value)
		{
			Attributes[name] = value;
		}

		public void AddMetric(string name, double value)
		{
			Metrics[name] = value;
		}
	}

	// A purchase: its properties become attributes and metrics as they are set.
	public class AmazonMobileAnalyticsMonetizationEvent : AmazonMobileAnalyticsEvent
	{
		public AmazonMobileAnalyticsMonetizationEvent() : base("_monetization.purchase")
		{
		}

		public string ProductId { set { AddAttribute("_product_id", value); } }
		public string Currency { set { AddAttribute("_currency", value); } }
		public string ItemPriceFormatted { set { AddAttribute("_item_price_formatted", value); } }
		public double ItemPrice { set { AddMetric("_item_price", value); } }
		public double Quantity { set { AddMetric("_quantity", value); } }
	}
}

namespace Amazon.Runtime
{
	public class AmazonServiceResult
	{
	}
}

namespace Amazon.MobileAnalytics.Model
{
	public class PutEventsRequest
	{
	}
}
