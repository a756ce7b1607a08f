// The start: registers the controllers (Newtonsoft JSON, as the controllers expect) and listens where --urls says.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson();
var app = builder.Build();
app.MapControllers();
app.Run();
