using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Nancy.Owin;
using Microsoft.Extensions.Configuration;

namespace PowerShellCmdletsRestServer
{
    public class Startup
    {
        private readonly IConfiguration config;

        public Startup(IHostingEnvironment env)
        {
            var builder = new ConfigurationBuilder()
                .SetBasePath(env.ContentRootPath);
            // No configuration sources are added, so config holds no values.
            config = builder.Build();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline:
        public void Configure(IApplicationBuilder app)
        {
            // Every request goes to Nancy through the OWIN adapter, set up by this bootstrapper.
            app.UseOwin(x => x.UseNancy(opt => opt.Bootstrapper = new AuthenticationBootstrapper()));
        }
    }
}
