/*
 * Handles note operations on a remote API: listing and counting notes for a user or entity,
 * reading one note, saving through three endpoints, completing task notes, and removing or
 * deleting notes. Each method builds a query string, adds a model as the POST body when one is
 * given, and awaits the communication wrapper; every catch rethrows unchanged. SaveNote and
 * SaveNoteFromOnlinePortal first fetch the stored note by NoteID and map the incoming note onto it
 * before posting, so each makes two remote calls in sequence.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using RestSharp;
using System.Net.Http.Headers;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
namespace Lordalia.Api.Services.Builders
{
    public class NotesWebServiceBuilder
    {
        /// <summary>
        /// The two fetch-then-save methods use this mapper to copy the incoming note's values onto
        /// the note they fetched.
        /// </summary>
        private IMapper _mapper;
        private ICommunicationWrapper _restClient;
        public NotesWebServiceBuilder(
            IMapper mapper,
            ICommunicationWrapper restClient
        )
        {
            _mapper = mapper;
            _restClient = restClient;
        }
        public async Task<List<SdlNoteModel>> LoadAllNotes(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntityEnum, int pNoteEntityID, DateTime? pActiveDate = null)
        {
            try
            {
                // pNoteEntityEnum is concatenated as its member name, not its number. A null
                // pActiveDate adds nothing after the key, leaving an empty &pActiveDate=, while a
                // set date is sent as yyyy-MM-dd.
                return await _restClient.WebApiCall<List<SdlNoteModel>>("LoadAllNotes" + "?pUserID=" + pUserID + "&pReminded=" + pReminded + "&pDailyReminder=" + pDailyReminder + "&pNoteEntityEnum=" + pNoteEntityEnum + "&pNoteEntityID=" + pNoteEntityID + "&pActiveDate=" + (pActiveDate == null ? null : ((DateTime)pActiveDate).ToString("yyyy-MM-dd")));
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> CompleteNotes(CompleteEmployeeTaskNotesParams pData)
        {
            try
            {
                // This posts pData as the body to the CompleteEmployeeTaskNotes endpoint, whose
                // name differs from the method's.
                return await _restClient.WebApiCall<bool>("CompleteEmployeeTaskNotes", pData, RestSharp.Method.Post);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<SdlNoteModel> GetNote(int pNoteID)
        {
            try
            {
                return await _restClient.WebApiCall<SdlNoteModel>("GetNote" + "?pNoteID=" + pNoteID);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> SaveNote(SdlNoteModel pNote, int pActiveUserID)
        {
            try
            {
                // The fetch runs before the save, so if reading the stored note fails, the save
                // request is never sent.
                SdlNoteModel vNote = await GetNote(pNote.NoteID);
                vNote = _mapper.Map<SdlNoteModel, SdlNoteModel>(pNote, vNote);
                // The request body is pNote exactly as passed in, and pActiveUserID goes in the
                // query string.
                return await _restClient.WebApiCall<bool>("SaveNote" + "?pActiveUserID=" + pActiveUserID, pNote, RestSharp.Method.Post);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<SdlNoteModel> SaveNoteFromOnlinePortal(SdlNoteModel pNote)
        {
            try
            {
                // This follows the same fetch-then-map sequence as SaveNote, but sends no user ID
                // and returns the note model from the service instead of a bool.
                SdlNoteModel vNote = await GetNote(pNote.NoteID);
                vNote = _mapper.Map<SdlNoteModel, SdlNoteModel>(pNote, vNote);
                return await _restClient.WebApiCall<SdlNoteModel>("SaveNoteFromOnlinePortal", pNote, RestSharp.Method.Post);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<SdlNoteModel> SaveNote1(SdlNoteModel pNote, int pActiveUserID)
        {
            try
            {
                // SaveNote1 skips the fetch and the mapping, posts pNote directly and returns the
                // note the service sends back.
                return await _restClient.WebApiCall<SdlNoteModel>("SaveNote1" + "?pActiveUserID=" + pActiveUserID, pNote, RestSharp.Method.Post);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> ActiveNotesOnGroup(int pEmployeeGroupID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("ActiveNotesOnGroup" + "?pEmployeeGroupID=" + pEmployeeGroupID);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> RemoveGroupNote(int pEmployeeGroupID, int pMasterNoteID, int pNoteID)
        {
            try
            {
                // The query keys are appended in the order master note, note, group, which differs
                // from the method's parameter order.
                return await _restClient.WebApiCall<bool>("RemoveGroupNote" + "?pMasterNoteID=" + pMasterNoteID + "&pNoteID=" + pNoteID + "&pEmployeeGroupID=" + pEmployeeGroupID);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> DeleteNoteByID(int pNoteID)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("DeleteNoteByID" + "?pNoteID=" + pNoteID);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<bool> CheckIfNoteExist(int pEntityID, int pNoteEntity)
        {
            try
            {
                // pNoteEntity is a plain int here, whereas the other methods send a NoteEntity
                // enum by its name.
                return await _restClient.WebApiCall<bool>("CheckIfNoteExist" + "?pEntityID=" + pEntityID + "&pNoteEntity=" + pNoteEntity);
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task<int> CountNotes(int pUserID, bool pReminded, bool pDailyReminder, NoteEntity pNoteEntityEnum, int pNoteEntityID, DateTime? pActiveDate = null)
        {
            try
            {
                // This builds the same query as LoadAllNotes but against the CountNotes endpoint,
                // so the two strings must be edited together to stay aligned.
                return await _restClient.WebApiCall<int>("CountNotes" + "?pUserID=" + pUserID + "&pReminded=" + pReminded + "&pDailyReminder=" + pDailyReminder + "&pNoteEntityEnum=" + pNoteEntityEnum + "&pNoteEntityID=" + pNoteEntityID + "&pActiveDate=" + (pActiveDate == null ? null : ((DateTime)pActiveDate).ToString("yyyy-MM-dd")));
            }
            catch (Exception)
            {

                throw;
            }
        }
        public async Task DeleteNoteFromGroup(int pEmployeeGroupID, int pMasterNoteID, int pNoteID)
        {
            try
            {
                // This uses the non-generic WebApiCall, so no response is deserialized and the
                // method finishes without a value.
                await _restClient.WebApiCall("DeleteNoteFromGroup" + "?pEmployeeGroupID=" + pEmployeeGroupID + "&pMasterNoteID=" + pMasterNoteID + "&pNoteID=" + pNoteID);
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
