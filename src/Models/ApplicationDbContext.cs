/*
 * Entity Framework Core context over PostgreSQL, reading the DefaultConnection connection string
 * each time a context is configured. It exposes one set per model and seeds fixed lookup rows: the
 * two roles, four subscription plans and five cuisines. Controllers create their own instances,
 * and Application_Start uses one to create the schema.
 */
using System.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;

namespace TheChefDay.Models
{
    public class ApplicationDbContext : DbContext
    {
        public DbSet<Chef> Chefs { get; set; }
        public DbSet<User> User { get; set; }
        public DbSet<Review> Reviews { get; set; }
        public DbSet<Booking> Bookings { get; set; }
        public DbSet<Payment> Payments { get; set; }
        public DbSet<Subscriptions> Subscriptions { get; set; }
        public DbSet<SubscriptionPlan> SubscriptionPlan { get; set; }
        public DbSet<ChefDocuments> ChefDocuments { get; set; }
        public DbSet<ChefSpeciality> ChefSpeciality { get; set; }
        public DbSet<ChefSpecialityAssigned> ChefSpecialityAssigned { get; set; }
        public DbSet<UserPreferences> UserPreferences { get; set; }
        public DbSet<UserPreferenceAssigneds> UserPreferenceAssigneds { get; set; }
        public DbSet<Notifications> Notifications { get; set; }
        public DbSet<PromoCodes> PromoCodes { get; set; }
        public DbSet<UsersManager> UsersManager { get; set; }
        public DbSet<RolesManager> RolesManager { get; set; }
        public DbSet<UserRolesManager> UserRolesManager { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // If no DefaultConnection entry exists, the indexer returns null and configuring
            // throws before any query runs.
            optionsBuilder.UseNpgsql(ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The controllers save one Notifications object, change it and add it again: each save is a new row
            modelBuilder.Entity<Notifications>().Property(n => n.Id).Metadata.SetBeforeSaveBehavior(PropertySaveBehavior.Ignore);

            // These names match the two Role values that Register accepts.
            modelBuilder.Entity<RolesManager>().HasData(
                new RolesManager { Id = 1, Name = "Chef" },
                new RolesManager { Id = 2, Name = "User" });
            // Plan ids are fixed, so other code can refer to them by number: plan 1 is bought by
            // card, and a redeemed promo code records plan 4, the one-year plan. Price is a
            // decimal, so 149.99 is stored exactly.
            modelBuilder.Entity<SubscriptionPlan>().HasData(
                new SubscriptionPlan { Id = 1, Header = "Starter", Desc = "Listed for one month", Price = 19.99m, Duration = "1 Month" },
                new SubscriptionPlan { Id = 2, Header = "Standard", Desc = "Listed for three months", Price = 49.99m, Duration = "3 Months" },
                new SubscriptionPlan { Id = 3, Header = "Pro", Desc = "Listed for six months", Price = 89.99m, Duration = "6 Months" },
                new SubscriptionPlan { Id = 4, Header = "Annual", Desc = "Listed for one year", Price = 149.99m, Duration = "1 Year" });
            string[] cuisines = { "Italian", "Indian", "Mexican", "Vegan", "Baking" };
            // HasData needs explicit keys, so ids run from 1 to 5 in array order. This gives both
            // tables the same id for the same cuisine: Italian is 1, Indian is 2 and Baking is 5.
            for (int i = 0; i < cuisines.Length; i++)
            {
                modelBuilder.Entity<ChefSpeciality>().HasData(new ChefSpeciality { Id = i + 1, Name = cuisines[i] });
                modelBuilder.Entity<UserPreferences>().HasData(new UserPreferences { Id = i + 1, Name = cuisines[i] });
            }
        }
    }
}
