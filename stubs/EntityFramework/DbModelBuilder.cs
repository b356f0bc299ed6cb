// Stand-in for Entity Framework 6 (System.Data.Entity, System.Data.Entity.ModelConfiguration): the model
// builder and the fluent entity configuration the mappers call, recorded and applied to an EF Core model.
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Linq;
using System.Linq.Expressions;
using Core = Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace System.Data.Entity
{
    /// <summary>EF6 model builder: holds the entity configurations of a context.</summary>
    public class DbModelBuilder
    {
        public DbModelBuilder()
        {
            Configurations = new ConfigurationRegistrar();
        }

        public ConfigurationRegistrar Configurations { get; }

        internal string Key => string.Join(";", Configurations.Items.Select(x => x.Key));

        internal void Apply(Core.ModelBuilder modelBuilder)
        {
            foreach (var configuration in Configurations.Items)
            {
                configuration.Apply(modelBuilder);
            }
        }
    }
}

namespace System.Data.Entity.ModelConfiguration
{
    /// <summary>EF6 registrar of entity configurations.</summary>
    public class ConfigurationRegistrar
    {
        internal List<IEntityConfiguration> Items { get; } = new List<IEntityConfiguration>();

        public ConfigurationRegistrar Add<TEntityType>(EntityTypeConfiguration<TEntityType> entityTypeConfiguration) where TEntityType : class
        {
            Items.Add(entityTypeConfiguration);
            return this;
        }
    }

    internal interface IEntityConfiguration
    {
        string Key { get; }

        void Apply(Core.ModelBuilder modelBuilder);
    }

    /// <summary>EF6 fluent configuration of an entity type.</summary>
    public class EntityTypeConfiguration<TEntityType> : IEntityConfiguration where TEntityType : class
    {
        private readonly List<Action<Core.Metadata.Builders.EntityTypeBuilder<TEntityType>>> Actions = new List<Action<Core.Metadata.Builders.EntityTypeBuilder<TEntityType>>>();

        private string Table = typeof(TEntityType).Name;

        string IEntityConfiguration.Key => typeof(TEntityType).Name + "=" + Table;

        public EntityTypeConfiguration<TEntityType> HasKey<TKey>(Expression<Func<TEntityType, TKey>> keyExpression)
        {
            var body = keyExpression.Body is UnaryExpression unary ? unary.Operand : keyExpression.Body;
            var lambda = Expression.Lambda<Func<TEntityType, object>>(Expression.Convert(body, typeof(object)), keyExpression.Parameters);
            Actions.Add(b => b.HasKey(lambda));
            return this;
        }

        public PropertyConfiguration Property<TProperty>(Expression<Func<TEntityType, TProperty>> propertyExpression)
        {
            var configuration = new PropertyConfiguration();
            Actions.Add(b => configuration.Apply(b.Property(propertyExpression)));
            return configuration;
        }

        public EntityTypeConfiguration<TEntityType> ToTable(string tableName, string schemaName)
        {
            Table = schemaName + "." + tableName;
            Actions.Add(b => b.ToTable(tableName, schemaName));
            return this;
        }

        public EntityTypeConfiguration<TEntityType> Ignore<TProperty>(Expression<Func<TEntityType, TProperty>> propertyExpression)
        {
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            var name = ((MemberExpression)body).Member.Name;
            Actions.Add(b => b.Ignore(name));
            return this;
        }

        void IEntityConfiguration.Apply(Core.ModelBuilder modelBuilder)
        {
            var builder = modelBuilder.Entity<TEntityType>();
            foreach (var action in Actions)
            {
                action(builder);
            }
        }
    }

    /// <summary>EF6 fluent configuration of a property (the primitive, string and other kinds in one).</summary>
    public class PropertyConfiguration
    {
        private readonly List<Action<Core.Metadata.Builders.PropertyBuilder>> Actions = new List<Action<Core.Metadata.Builders.PropertyBuilder>>();

        public PropertyConfiguration IsRequired()
        {
            Actions.Add(b => b.IsRequired());
            return this;
        }

        /// <summary>
        /// A null value adds nothing here, unlike EF6, where HasMaxLength(null) removes the maximum
        /// length so that the column gets the default length.
        /// </summary>
        public PropertyConfiguration HasMaxLength(int? value)
        {
            Actions.Add(b =>
            {
                if (value.HasValue)
                {
                    b.HasMaxLength(value.Value);
                }
            });
            return this;
        }

        public PropertyConfiguration HasColumnName(string columnName)
        {
            Actions.Add(b => b.HasColumnName(columnName));
            return this;
        }

        /// <summary>
        /// Only DatabaseGeneratedOption.None has an effect here, and Identity and Computed are
        /// dropped, unlike EF6, where they mark the column as generated on insert, or on insert and
        /// update.
        /// </summary>
        public PropertyConfiguration HasDatabaseGeneratedOption(DatabaseGeneratedOption? databaseGeneratedOption)
        {
            Actions.Add(b =>
            {
                if (databaseGeneratedOption == DatabaseGeneratedOption.None)
                {
                    b.ValueGeneratedNever();
                }
            });
            return this;
        }

        internal void Apply(Core.Metadata.Builders.PropertyBuilder builder)
        {
            foreach (var action in Actions)
            {
                action(builder);
            }
        }
    }
}
