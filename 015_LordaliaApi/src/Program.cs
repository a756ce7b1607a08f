// The start: registers the controllers (Newtonsoft JSON, as the controllers expect) and listens where --urls says.
// Also what the controllers and attributes take: Autofac's RestClientModule (the venue's CommunicationWrapper),
// the AutoMapper profiles, IHttpClientFactory and IDataFactory (the cloud directory database).
using Autofac;
using Autofac.Extensions.DependencyInjection;
using AzurePortal;
using Lordalia.Api.Attributes;
using Lordalia.Api.AutofacModules;
using Lordalia.Api.Middleware;
using Lordalia.Domain;
using Lordalia.Domain.Interfaces;
using Newtonsoft.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);

builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container => container.RegisterModule(new RestClientModule()));

builder.Services.AddControllers(options => options.Filters.Add(new LordaliaExceptionAttribute()))
    .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());
builder.Services.AddHttpClient();
builder.Services.AddAutoMapper(cfg => { }, typeof(Program).Assembly);

// The cloud directory database (dbo.authAPISel and the other auth* procedures): the connection string
// ConnectionStrings:AUTHDB, else the AUTHDB environment variable.
string directoryConnectionString = builder.Configuration.GetConnectionString("AUTHDB");
if (string.IsNullOrWhiteSpace(directoryConnectionString))
{
    directoryConnectionString = HostedServices.GetEnvironmentVariable(HostedServices.ConnType.AUTHDB);
}

builder.Services.AddScoped<IDataFactory>(_ => string.IsNullOrWhiteSpace(directoryConnectionString)
    ? new DataFactory()
    : new DataFactory(directoryConnectionString));

var app = builder.Build();
app.UseMiddleware<UnhandledExceptionMiddleware>();
app.MapControllers();
app.Run();
