/*
 * Sets up a controller-routed web API, stores the configured MobileApi connection string once the
 * app is built, then serves requests until shutdown.
 */
using MobileApi.Model;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();

var app = builder.Build();
// Every query reads global.sampleConnectionString.
global.sampleConnectionString = app.Configuration.GetConnectionString("MobileApi");
app.MapControllers();
app.Run();

public partial class Program { }
