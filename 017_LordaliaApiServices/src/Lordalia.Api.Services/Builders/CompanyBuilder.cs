/*
 * Reads, adds and removes venue-company records through CompanyDao. Each call opens a new DAO over
 * the shared IDataFactory and disposes it before returning. Get hands the DAO result to AutoMapper
 * to build Company objects. Insert and Delete turn the first row's "output" column of the
 * DataTable the DAO returns into a ResponseResult: 1 means success, and any other value is passed
 * back as the Id with "Failed".
 */
using Lordalia.Api.Services.DAO;
using Lordalia.Domain.DTOs.Admin;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using AutoMapper;
using System.Collections.Generic;
using Lordalia.Domain.DTOs.Other;
using System.Data;

namespace Lordalia.Api.Services.Builders
{
    public class CompanyBuilder : ICompany
    {
        IDataFactory _context;
        private IMapper _mapper;

        public CompanyBuilder(IDataFactory context, IMapper mapper)
        {
            _context = context;
            _mapper = mapper;
        }

        public List<Company> Get(int companyCode)
        {
            using (CompanyDao c = new CompanyDao(_context))
            {
                // Mapping runs inside the using block, so it finishes before the DAO is disposed.
                return _mapper.Map<List<Company>>(c.Get(companyCode));
            }
        }

        public ResponseResult Insert(int pVenueID, string pVenueName, string pUrl)
        {
            ResponseResult response = new ResponseResult();
            using (CompanyDao dao = new CompanyDao(_context))
            {
                // A null name is rejected with Id -1 before the DAO is called; an empty string
                // still goes through.
                if(pVenueName == null)
                {
                    response.Id = -1;
                    response.Description = "Failed";
                    return response;
                }
                using (DataTable table = dao.Insert(pVenueID, pVenueName, pUrl))
                {
                    // The table must hold at least one row with an int "output" column. Example:
                    // output 0 gives Id 0 and "Failed", and output 1 gives Id 1 and
                    // "Successfully".
                    if (table.Rows[0].Field<int>("output") != 1)
                    {
                        response.Id = table.Rows[0].Field<int>("output");
                        response.Description = "Failed";
                    }
                    else
                    {
                        response.Id = table.Rows[0].Field<int>("output");
                        response.Description = "Successfully";
                    }
                }
            }
            return response;
        }

        public ResponseResult Delete(int pVenueID)
        {
            ResponseResult response = new ResponseResult();
            using (CompanyDao dao = new CompanyDao(_context))
            {
                // Zero and negative IDs are refused with Id -1 without calling the DAO.
                if(pVenueID <= 0)
                {
                    response.Id = -1;
                    response.Description = "Failed";
                    return response;
                }
                using(DataTable table = dao.Delete(pVenueID))
                {
                    if (table.Rows[0].Field<int>("output") != 1)
                    {
                        response.Id = table.Rows[0].Field<int>("output");
                        response.Description = "Failed";
                    }
                    else
                    {
                        response.Id = table.Rows[0].Field<int>("output");
                        response.Description = "Successfully";
                    }
                }
            }
            return response;
        }
    }
}
