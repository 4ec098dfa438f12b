using Microsoft.AspNetCore.Builder;

namespace WelteLio.Shared.Http;

/// <summary>
/// <c>Cache-Control: no-store</c> by default for every response that doesn't state a caching policy, so tokens, OIDC redirects and session material can't end up in anyone's cache or history.
/// "No policy" means no <c>Cache-Control</c> at all. A response that declares its own <c>Cache-Control</c> keeps it.
/// Set once so it can't be missed per action; what is cacheable is then <em>declared</em>, next to the action that serves it, not <em>permitted</em> here.
/// It fires when the response starts, because that is where headers become final and where the value can still be replaced. <see cref="NoStoreUnlessCacheable"/> states the test and is what those controllers call, so the two cannot drift apart.
/// </summary>
public static class NoStore
{
	public static IApplicationBuilder UseNoStoreByDefault(this IApplicationBuilder app)
	{
		return app.Use(
			(context, next) =>
			{
				// Registered per request before calling next, so the callback exists before
				// anything downstream can start writing the body.
				context.Response.OnStarting(() =>
					{
						var headers = context.Response.Headers;
						NoStoreUnlessCacheable(headers);
						return Task.CompletedTask;
					});
				// The default itself is applied later, in OnStarting; the middleware only arms it
				// and passes the request on.
				return next();
			});
	}

	/// <summary>
	/// Applies <c>no-store</c> unless someone has spoken. The only name for the rule, so <see cref="UseNoStoreByDefault"/> and the controllers that decide ahead of time cannot drift apart.
	/// </summary>
	public static void NoStoreUnlessCacheable(Microsoft.AspNetCore.Http.IHeaderDictionary headers)
	{
		// IsNullOrEmpty treats a header present with an empty value the same as no header, so an
		// empty Cache-Control still becomes no-store.
		if (string.IsNullOrEmpty(headers.CacheControl))
		{
			headers.CacheControl = "no-store";
		}
	}
}
