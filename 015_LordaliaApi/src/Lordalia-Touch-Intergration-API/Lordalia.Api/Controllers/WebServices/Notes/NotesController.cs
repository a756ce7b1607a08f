/*
 * Exposes note endpoints under the notes route and reaches a venue's remote API in two ways.
 * Actions marked LordaliaAuthorize use getNotesWebService, which takes the venue ID from Session.
 * Actions marked ServiceKeyAuthorize take pVenueID from the query and use getAnonWebService, which
 * returns null when the venue has no usable URL. Every action builds a new NotesWebServiceBuilder
 * per request, awaits one builder call and returns its result as is. The service-key actions
 * return null, false or the submitted note when no builder is available.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain.Interfaces;
using System;

namespace Lordalia.Api.Controllers.WebServices.Notes
{
    [ApiController]
    [Route("notes")]
    public class NotesController : _BaseController
    {
        private IMapper _mapper;
        private Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> _restClientFactory;
        private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
        private IDataFactory _context;

        public NotesController(IMapper mapper, 
            Func<System.Net.Http.IHttpClientFactory, string, int, ICommunicationWrapper> restClientFactory, 
            System.Net.Http.IHttpClientFactory httpClientFactory, 
            IDataFactory context)
        {
            _mapper = mapper;
            _restClientFactory = restClientFactory;
            _httpClientFactory = httpClientFactory;
            _context = context;
        }

        /// <summary>
        /// Reads the URL list for the session's venue and uses its first entry without checking for
        /// a null or empty list or an empty ApiPath. A null or empty list therefore makes the
        /// indexing throw instead of giving a fallback value.
        /// </summary>
        private NotesWebServiceBuilder getNotesWebService()
        {
						IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            var url = builder.GetUrls(Session.SessionLordaliaVenueID)[0];
						ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, url.ApiPath, Session.SessionLordaliaVenueID);
            return new NotesWebServiceBuilder(_mapper, restClient);
        }

        /// <summary>
        /// Does not check the venue ID itself, so zero or a negative ID still goes to GetUrls. It
        /// returns null only when the list is null or empty or the first entry has no ApiPath.
        /// </summary>
        private NotesWebServiceBuilder getAnonWebService(int pVenueID)
        {
            IDatabaseConfigManagerBuilder builder = new DatabaseConfigManagerBuilder(_context);
            var urls = builder.GetUrls(pVenueID);
            if (urls == null || urls.Count <= 0)
                return null;
            var api = urls[0];
            if (string.IsNullOrEmpty(api.ApiPath))
                return null;
            ICommunicationWrapper restClient = _restClientFactory(_httpClientFactory, api.ApiPath, pVenueID);
            return new NotesWebServiceBuilder(_mapper, restClient);
        }

        /// <summary>
        /// The empty route binds this action to the controller's base path, so a GET on notes
        /// itself lands here. pActiveDate may be left out of the query, and it is then null.
        /// </summary>
        [Route("")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Infrastructure.Common.Models.SdlNoteModel>> LoadAllNotes([FromQuery] int pUserID, [FromQuery] bool pReminded, [FromQuery] bool pDailyReminder, [FromQuery] NoteEntity pNoteEntityEnum, [FromQuery] int pNoteEntityID, [FromQuery] DateTime? pActiveDate = null)
        {
            var result = await getNotesWebService().LoadAllNotes(pUserID, pReminded, pDailyReminder, pNoteEntityEnum, pNoteEntityID, pActiveDate);
            return result;
        }

        [Route("GetNote")]
        [HttpGet]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.SdlNoteModel> GetNote([FromQuery] int pNoteID, [FromQuery] int pVenueID)
        {
            var ws = getAnonWebService(pVenueID);
            // Without a builder the action returns null rather than an error status; ASP.NET Core
            // by default sends that as a 204 No Content response.
            if (ws == null)
                return null;
            var result = await ws.GetNote(pNoteID);
            return result;
        }

        /// <summary>
        /// This overloads GetNote by its parameter list. The separate GetNote1 route keeps both
        /// overloads reachable, and this one takes the venue from Session instead of the query.
        /// </summary>
        [Route("GetNote1")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.SdlNoteModel> GetNote([FromQuery] int pNoteID)
        {
            var result = await getNotesWebService().GetNote(pNoteID);
            return result;
        }

        [Route("ActiveNotesOnGroup")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<bool> ActiveNotesOnGroup([FromQuery] int pEmployeeGroupID)
        {
            var result = await getNotesWebService().ActiveNotesOnGroup(pEmployeeGroupID);
            return result;
        }

        [Route("RemoveGroupNote")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<bool> RemoveGroupNote([FromQuery] int pEmployeeGroupID, [FromQuery] int pMasterNoteID, [FromQuery] int pNoteID)
        {
            var result = await getNotesWebService().RemoveGroupNote(pEmployeeGroupID, pMasterNoteID, pNoteID);
            return result;
        }

        /// <summary>
        /// The route is DeleteNoteByID while the method is named DeleteGroupNoteByID. Clients
        /// address it by the route, and the deletion goes through the builder's DeleteNoteByID.
        /// </summary>
        [Route("DeleteNoteByID")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<bool> DeleteGroupNoteByID([FromQuery] int pNoteID)
        {
            var result = await getNotesWebService().DeleteNoteByID(pNoteID);
            return result;
        }

        /// <summary>
        /// Takes the same filter parameters as LoadAllNotes and returns the builder's count for
        /// them.
        /// </summary>
        [Route("CountNotes")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<int> CountNotes([FromQuery] int pUserID, [FromQuery] bool pReminded, [FromQuery] bool pDailyReminder, [FromQuery] NoteEntity pNoteEntityEnum, [FromQuery] int pNoteEntityID, [FromQuery] DateTime? pActiveDate = null)
        {
            var result = await getNotesWebService().CountNotes(pUserID, pReminded, pDailyReminder, pNoteEntityEnum, pNoteEntityID, pActiveDate);
            return result;
        }

        [Route("CheckIfNoteExist")]
        [HttpGet]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<bool> CheckIfNoteExist([FromQuery] int pEntityID, [FromQuery] int pNoteEntity)
        {
            var result = await getNotesWebService().CheckIfNoteExist(pEntityID, pNoteEntity);
            return result;
        }

        [Route("CompleteNotes")]
        [HttpPost]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<bool> CompleteNotes([FromBody] CompleteEmployeeTaskNotesParams pData)
        {
            var result = await getNotesWebService().CompleteNotes(pData);
            return result;
        }

        [Route("SaveNote")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<bool> SaveNote([FromBody] Infrastructure.Common.Models.SdlNoteModel pNote, [FromQuery] int pVenueID, [FromQuery] int pActiveUserID)
        {
            var ws = getAnonWebService(pVenueID);
            if (ws == null)
                return false;
            var result = await ws.SaveNote(pNote, pActiveUserID);
            return result;
        }

        [Route("SaveNoteFromOnlinePortal")]
        [HttpPost]
        [ServiceKeyAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.SdlNoteModel> SaveNoteFromOnlinePortal([FromBody] Infrastructure.Common.Models.SdlNoteModel pNote, [FromQuery] int pVenueID)
        {
            var ws = getAnonWebService(pVenueID);
            // Returns the submitted note unchanged when no builder is available, so getting the
            // same note back does not by itself show that it was stored.
            if (ws == null)
                return pNote;
            var result = await ws.SaveNoteFromOnlinePortal(pNote);
            return result;
        }

        /// <summary>
        /// Unlike SaveNote, which returns a bool and needs pVenueID, this session-based variant
        /// returns the note the builder gives back.
        /// </summary>
        [Route("SaveNote1")]
        [HttpPost]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task<Infrastructure.Common.Models.SdlNoteModel> SaveNote1([FromBody] Infrastructure.Common.Models.SdlNoteModel pNote, [FromQuery] int pActiveUserID)
        {
            var result = await getNotesWebService().SaveNote1(pNote, pActiveUserID);
            return result;
        }

        /// <summary>
        /// Returns no value; an exception from the builder call propagates out of the awaited task.
        /// </summary>
        [Route("DeleteNoteFromGroup")]
        [HttpPost]
        [LordaliaAuthorize]
        public async System.Threading.Tasks.Task DeleteNoteFromGroup([FromQuery] int pEmployeeGroupID, [FromQuery] int pMasterNoteID, [FromQuery] int pNoteID)
        {
            await getNotesWebService().DeleteNoteFromGroup(pEmployeeGroupID, pMasterNoteID, pNoteID);
        }
    }
}
