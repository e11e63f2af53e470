using CalvoTo.Alerts.Server.Email;
using CalvoTo.Alerts.Server.Interfaces;
using CalvoTo.Alerts.Server.Processor;
using CalvoTo.Alerts.Server.SignalR;
using CalvoTo.Alerts.Server.DAO.Interfaces;
using CalvoTo.Alerts.Server.DAO.SqlServer;
using CalvoTo.Alerts.Server.Repository.Interfaces;
using CalvoTo.Alerts.Server.Settings;
using CalvoTo.Alerts.Server.OnPremise;
using SignalRSwaggerGen;
using CalvoTo.Alerts.Server.Controllers;
using CalvoTo.Alerts.Server.Hosting;
using CalvoTo.Alerts.Server.DAO.InMemory;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace CalvoTo.Alerts.Server.Main
{
    /// <summary>
    /// Startup class.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Application settings.
        /// </summary>
        private readonly ApplicationSettings applicationSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="Startup"/> class.
        /// </summary>
        /// <param name="applicationSettings">Application settings.</param>
        public Startup(ApplicationSettings applicationSettings)
        {
            this.applicationSettings = applicationSettings;
        }
        
        /// <summary>
        /// This method gets called by the runtime. Use this method to add services to the container.
        /// </summary>
        /// <param name="services">The services.</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            // Detailed errors send hub exception messages to the calling client.
            services.AddSignalR(options => options.EnableDetailedErrors = true);

            // HostMode decides where connections live: SQL Server (hosted) or memory (on-premise).
            // Both are singletons, so every request and hub call shares one store. Connection
            // strings are registered only for the SQL Server case.
            if (this.applicationSettings.ServiceSettings.HostMode)
            {
                services.AddSingleton(this.applicationSettings.ConnectionStrings);
                services.AddSingleton<IAlertConnectionsDAO, SqlServerAlertConnectionsDAO>();
                services.AddSingleton<IAlertConnectionsRepository, HostingAlertConnectionsRepository>();
            }
            else
            {
                services.AddSingleton<IAlertConnectionsDAO, InMemoryAlertConnectionsDAO>();
                services.AddSingleton<IAlertConnectionsRepository, OnPremiseAlertConnectionsRepository>();
            }

            // Scoped, so each request or hub invocation gets its own e-mail channel and processor.
            services.AddScoped<IEmailChannel, EmailChannel>();
            services.AddScoped<IAlertsProcessor, AlertsProcessor>();
            services.AddEndpointsApiExplorer();
            services.AddSwaggerGen(options =>
            {
                // Scanning the AlertHub assembly puts hub methods into the Swagger documents.
                options.AddSignalRSwaggerGen(o => o.ScanAssembly(typeof(AlertHub).Assembly));
            });

            // An empty request body binds to a default value instead of failing model binding.
            // AlertsController lives in another assembly and is only found through the application
            // part.
            services.AddMvc(options =>
            {
                options.AllowEmptyInputInBodyModelBinding = true;
            })
            .AddApplicationPart(typeof(AlertsController).Assembly)
            .AddNewtonsoftJson(setup =>
            {
                // JSON uses camelCase names and omits null properties, so clients cannot rely on
                // null fields being present.
                setup.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
                setup.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
            });

            // Any origin, method and header is allowed; AllowAnyOrigin cannot be combined with
            // AllowCredentials.
            services.AddCors(o => o.AddPolicy("AllowAll", builder =>
            {
                builder.AllowAnyOrigin()
                    .AllowAnyMethod()
                    .AllowAnyHeader();
            }));
        }

        /// <summary>
        /// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        /// </summary>
        /// <param name="app">Application builder.</param>
        /// <param name="env">Web host environment.</param>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Swagger and the exception page turn on in Development or when ForceSwagger is set. The
            // exception page comes first so that it catches the exceptions of everything after it.
            bool developerTools = this.applicationSettings.ServiceSettings.ForceSwagger || env.IsDevelopment();
            if (developerTools)
            {
                app.UseDeveloperExceptionPage();
            }

            // UseDefaultFiles only rewrites a folder request to its default file, so it must run
            // before UseStaticFiles.
            app.UseDefaultFiles();
            app.UseStaticFiles();
            app.UseRouting();

            // CORS sits between routing and endpoints so it covers both controllers and the hub.
            app.UseCors("AllowAll");

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHub<AlertHub>("/alertHub");
            });

            if (developerTools)
            {
                app.UseSwagger();
                app.UseSwaggerUI();
            }
        }
    }
}
