/*
 * Adds ticket category lookups to IService: custom categories as a list or by Guid id, and a
 * single category found by name.
 */
using System;
using System.Collections.Generic;
using Dorleria.NetExam.Infrastructure.Common;
using Dorleria.NetExam.Infrastructure.Entities;

namespace Dorleria.NetExam.Infrastructure.Services
{
    public interface ITicketCategoryService : IService<TicketCategory>
    {
        List<TicketCategory> GetCustomCategoryList();

        TicketCategory GetCustomCategoryById(Guid id);

        TicketCategory GetByName(string categoryName);
    }
}
