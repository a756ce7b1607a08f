// The start: registers the controllers (Newtonsoft JSON, as the controllers expect), what their constructors take
// (IHttpContextAccessor; 004's file store and its StorageOptions), and listens where --urls says.
// The venue database connection is read by 013 (DatabaseHandler.DBServer) from the SQL_SERVER_SERVER setting.
// [ReloadCache] is an IAsyncActionFilter attribute on the controllers: MVC runs it per request without registration.
using Lordalia.Storage.Infrastructure;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddHttpContextAccessor();
builder.Services.AddStorage(builder.Configuration);
var app = builder.Build();
app.MapControllers();
app.Run();
