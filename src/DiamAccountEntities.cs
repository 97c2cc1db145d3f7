/*
 * Entity Framework context with one DbSet per table or view of the database-first model, through
 * which the entity classes in this namespace are queried and saved. It takes its connection from
 * the configuration entry named DiamAccountEntities and relies on that model rather than on Code
 * First conventions.
 */
namespace DiamondAccountWeb
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class DiamAccountEntities : DbContext
    {
        /// <summary>
        /// The name= form makes Entity Framework require a connection string with exactly this name
        /// in the configuration file instead of building one by convention.
        /// </summary>
        public DiamAccountEntities()
            : base("name=DiamAccountEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Code First model building is refused, so the model must come from the mapping
            // metadata referenced by the connection string.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<demo> demoes { get; set; }
        public virtual DbSet<purchase> purchases { get; set; }
        public virtual DbSet<subpurchase> subpurchases { get; set; }
        public virtual DbSet<partymst> partymsts { get; set; }
        public virtual DbSet<sell> sells { get; set; }
        public virtual DbSet<subsell> subsells { get; set; }
        public virtual DbSet<kharchamst> kharchamsts { get; set; }
        public virtual DbSet<bankbalance> bankbalances { get; set; }
        public virtual DbSet<banktransfer> banktransfers { get; set; }
        public virtual DbSet<exrate> exrates { get; set; }
        public virtual DbSet<paymentreceive_> paymentreceive_ { get; set; }
        public virtual DbSet<uchina> uchinas { get; set; }
        public virtual DbSet<uchinapayrec> uchinapayrecs { get; set; }
        public virtual DbSet<temptbl> temptbls { get; set; }
        public virtual DbSet<tradinguchina> tradinguchinas { get; set; }
        public virtual DbSet<tokentbl> tokentbls { get; set; }
        public virtual DbSet<jwttokentbl> jwttokentbls { get; set; }
        public virtual DbSet<usermst> usermsts { get; set; }
        public virtual DbSet<alluchinapayrec> alluchinapayrecs { get; set; }
        public virtual DbSet<viauchina> viauchinas { get; set; }
        public virtual DbSet<stockloss> stocklosses { get; set; }
        public virtual DbSet<expenseentry> expenseentries { get; set; }
    }
}
