/*
 * Runs a minimal web API of four GET routes that return portfolio and coin data as JSON. A
 * middleware turns an AppException thrown by any route into a 400 response.
 */
using cryptows.classes;

// The web service: each route makes the class it needs and hands it the caller's bearer token.
var app = WebApplication.CreateBuilder(args).Build();

// It wraps every later step, so it catches AppException from any route and sends {"message": ...};
// other exceptions pass through.
app.Use(async (context, next) =>
{
    try
    {
        await next();
    }
    catch (AppException e)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsJsonAsync(new { message = e.Message });
    }
});

// It strips the "Bearer " prefix; with no Authorization header the token is an empty string.
static string Token(HttpRequest request) => request.Headers.Authorization.ToString().Replace("Bearer ", "");

app.MapGet("/api/portfolio/overview", (HttpRequest request) => new clsCrypto()._portfolioOverview(Token(request)));
app.MapGet("/api/portfolio/history/{days}", (HttpRequest request, int days) => new clsCrypto()._portfolioHistory(Token(request), days));
app.MapGet("/api/portfolio/coins", (HttpRequest request) => new clsCrypto()._portfolioCoinStats(Token(request)));
app.MapGet("/api/coinview", (HttpRequest request, string holdingId) => new clsCoinView().CryptoCoinView(Token(request), holdingId));

app.Run();
