namespace WebPublico.WebUI.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using WebPublico.WebUI.Models;

    internal sealed class Configuration : DbMigrationsConfiguration<WebPublico.WebUI.Models.ApplicationDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
        }

        protected override void Seed(WebPublico.WebUI.Models.ApplicationDbContext context)
        {
        }
    }
}
