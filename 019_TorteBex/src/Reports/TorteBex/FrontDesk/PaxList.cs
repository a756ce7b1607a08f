/*
 * Builds a two-section "Pax List" worksheet for the active venue. For each day in a date range, it
 * counts rooms, adults and up to three child categories, split into arrivals, stay-overs,
 * departures and in-house guests. GetPaxListReport resets the shared cursor fields and the
 * worksheet, then runs PaxListData. PaxListData writes the headings, calls getDates to fill
 * mDateArray, and for each date queries getRooms and getPax (accommodation) or getConfPax
 * (conference), both of which run getAllPax. A child column appears only when the venue's matching
 * child label is non-empty. The finished sheet is handed to Converter.ConvertFromExcel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;

namespace TorteBex.FrontDesk
{
	/// <summary>
	/// Keeps its worksheet, cursor and date range in instance fields, so one instance should run
	/// one report at a time; each GetPaxListReport call replaces the worksheet and resets the
	/// cursor.
	/// </summary>
	public class PaxList
	{
		/// <summary>
		/// Selects which date condition getRooms appends to its count query; the pax queries take
		/// their date condition as a SQL fragment string instead.
		/// </summary>
		private enum RoomType
		{
			Arrive = 1,
			Depart = 2,
			StayOver = 3,
			InHouse = 4
		}

		/// <summary>
		/// 1-based column cursor into mExcelView; each write uses mCol++ so it always points at the
		/// next free cell, and skipped columns are made by a bare mCol++.
		/// </summary>
		private int mCol = 1;

		/// <summary>
		/// Worksheet being filled; created anew by GetPaxListReport, so PaxListData must not run
		/// before it.
		/// </summary>
		private ClosedXML mExcelView;
		/// <summary>
		/// Midnight of the first reported day, set from the caller's start date with its time part
		/// dropped.
		/// </summary>
		private DateTime mStartDate;
		private DateTime mEndDate;
		/// <summary>
		/// One entry per reported day at midnight, filled by getDates; the loops in PaxListData
		/// skip their body when it is null.
		/// </summary>
		private DateTime[] mDateArray;

		/// <summary>
		/// 1-based row cursor, shared by the accommodation and conference sections so the second
		/// section is written below the first.
		/// </summary>
		private int mRow = 1;
		/// <summary>
		/// Day count computed by getDates; -1 until that method has run.
		/// </summary>
		private int mPeriod = -1;

		/// <summary>
		/// Entry point: normalises the range to whole days, fills the sheet, then wraps it with a
		/// title and description into a ReportModel. Example: start 3 May 14:00 and end 5 May 09:00
		/// become 3 May 00:00 and 5 May 23:59:59.
		/// </summary>
		public async Task<ReportModel> GetPaxListReport(DateTime pStartDate, DateTime pEndDate, List<int> pProductTypeIDs)
		{
			// Replacing the view and resetting both cursors lets the same instance produce a fresh
			// report on a later call.
			mExcelView = new ClosedXML("Pax List");
			mCol = mRow = 1;
			mStartDate = pStartDate.Date;
			// One day minus one second is added so the end bound covers the whole of the last day.
			mEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
			
			var description = new List<string>()
				{
					"This report generates a list of the number of adults and children by Arrival, Stay Over and Departure Dates between a user specified time period.",
					"List is split into accommodation and conference bookings.",
					"Items are sorted according to the dates of the reservations."
				};

			await PaxListData(pProductTypeIDs);

			// mEndDate still carries the 23:59:59 time when passed to the converter.
			return Converter.ConvertFromExcel(mExcelView, "Pax List", description, mStartDate, mEndDate);
		}

		/// <summary>
		/// Writes both sections in a fixed order: accommodation headings, per-day rows and totals,
		/// a blank row, then conference headings, rows and totals. Each block of Rooms, Adults and
		/// present child columns is followed by one empty spacer column. Totals are kept in locals
		/// and written once per section.
		/// </summary>
		private async Task PaxListData(List<int> pProductTypeIDs)
		{
			var room = 0;
			var adults = 0;
			var child1 = 0;
			var child2 = 0;
			var child3 = 0;

			var totRoomArrivals = 0;
			var totAdultsArrivals = 0;
			var totChild1Arrivals = 0;
			var totChild2Arrivals = 0;
			var totChild3Arrivals = 0;

			var totRoomStayOvers = 0;
			var totAdultsStayOvers = 0;
			var totChild1StayOvers = 0;
			var totChild2StayOvers = 0;
			var totChild3StayOvers = 0;

			var totRoomDepartures = 0;
			var totAdultsDepartures = 0;
			var totChild1Departures = 0;
			var totChild2Departures = 0;
			var totChild3Departures = 0;

			var totRoomInhouse = 0;
			var totAdultsInhouse = 0;
			var totChild1Inhouse = 0;
			var totChild2Inhouse = 0;
			var totChild3Inhouse = 0;

			mExcelView.setPageOrientation(false);

			// Fragments placed into the WHERE clause of getAllPax, all using the @Date parameter.
			// Arrival and departure use the same date for both bounds, so they match only rows
			// whose date equals @Date. Stay-over needs arrival strictly before and departure
			// strictly after, while in-house also allows arrival on the day itself.
			var arrivalDateStr = " DateArrival>=@Date AND DateArrival<=@Date";
			var stayoverDateStr = " DateDepart>@Date AND DateArrival<@Date";
			var departureDateStr = " DateDepart>=@Date AND DateDepart<=@Date";
			var inhouseDateStr = "  DateArrival<=@Date AND DateDepart>@Date";

			//**********************************************************************
			// Adults
			//**********************************************************************
			// headings
			// cursor, col, row
			mCol = 1;
			// Column 1 holds the dates; the width, alignment and format set here apply only to it,
			// while the later loop formats columns from 2 onward.
			mExcelView.setColWidth(mCol, 12);
			mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
			// Only the accommodation heading rows are registered with addRowToColumnHeadersRange;
			// the conference headings further down are only bolded.
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);
			mExcelView.setColFormat(mCol, "dd/MM/yyyy");
			mExcelView.setCellValue(mRow, mCol++, "Accommodation");
			mExcelView.setCellValue(mRow, mCol++, "Arrivals");

			// Skips the rest of the Arrivals block so the next group title lands above its own
			// Rooms column. One step covers Adults, one step covers each present child label and
			// the final step covers the spacer. With two child labels, the titles sit in columns
			// 2, 7, 12 and 17.
			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, "StayOvers");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;
			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Departures");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;
			mCol++;
			// The In-House title goes on the current heading row, and mRow moves on so the
			// per-column heading row below is written on the next row.
			var row = mRow++;
			mExcelView.setCellValue(row, mCol++, "In-House");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;

			// The second heading row names each column. It must repeat exactly the same hasChild
			// checks as the data and totals rows, or values would sit under the wrong titles.
			mCol = 1;
			mExcelView.addRowToColumnHeadersRange(mRow);
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, mCol++, "Date");
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");

			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				// Child heading columns are set to text format before their label is written.
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}

			// Leaves the spacer column empty between the Arrivals headings and the StayOvers
			// headings.
			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");

			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}

			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");
			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}

			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");
			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setColFormatText(mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}


			// Moves past the heading rows so the first date row starts directly below them.
			mRow++;

			//get quantity of main dates
			getDates(mStartDate, mEndDate);

			//get data against dates
			if (mDateArray != null)
			{
				// One worksheet row per date; each row makes four group queries, each with one
				// room count and up to four pax sums, all run one after another.
				for (int i = 0; i < mDateArray.Length; i++)
				{
					// Clearing the values first means a child category the venue does not use
					// stays 0 instead of keeping the previous group's value.
					child3 = child2 = child1 = adults = room = 0;
					// Passing false for pConference counts only reservations with IsConfRoom
					// false, the accommodation side.
					room = await getRooms(mDateArray[i], RoomType.Arrive, false, pProductTypeIDs);
					adults = await getPax("Adults", arrivalDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getPax("Child1", arrivalDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getPax("Child2", arrivalDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getPax("Child3", arrivalDateStr, mDateArray[i], pProductTypeIDs);
					}

					// record data in excel
					mCol = 1;
					// Resetting mCol to 1 starts each date row at the date column; the date is
					// written as the DateTime's ToString() text.
					mExcelView.setCellValue(mRow, mCol++, mDateArray[i].ToString());
					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					// Each child value is written only when its label exists, matching the heading
					// columns built above.
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					//concat (c# skipping)using that column
					mCol++;

					// record total Arrivals data
					totRoomArrivals += room;
					totAdultsArrivals += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1Arrivals += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2Arrivals += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3Arrivals += child3;


					// Stay-over values continue on the same row after the spacer column skipped
					// just above.
					child3 = child2 = child1 = adults = room = 0;
					room = await getRooms(mDateArray[i], RoomType.StayOver, false, pProductTypeIDs);
					adults = await getPax("Adults", stayoverDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getPax("Child1", stayoverDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getPax("Child2", stayoverDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getPax("Child3", stayoverDateStr, mDateArray[i], pProductTypeIDs);
					}

					// record data in excel
					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					//concat (c# skipping)using that column
					mCol++;

					// record total StayOvers data
					totRoomStayOvers += room;
					totAdultsStayOvers += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1StayOvers += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2StayOvers += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3StayOvers += child3;


					// Departures use the same query shape, with the departure date condition.
					child3 = child2 = child1 = adults = room = 0;
					room = await getRooms(mDateArray[i], RoomType.Depart, false, pProductTypeIDs);
					adults = await getPax("Adults", departureDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getPax("Child1", departureDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getPax("Child2", departureDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getPax("Child3", departureDateStr, mDateArray[i], pProductTypeIDs);
					}

					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					//concat (c# skipping)using that column
					mCol++;

					// record total Departures data
					totRoomDepartures += room;
					totAdultsDepartures += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1Departures += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2Departures += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3Departures += child3;


					// In-house is the last group on the row.
					child3 = child2 = child1 = adults = room = 0;
					room = await getRooms(mDateArray[i], RoomType.InHouse, false, pProductTypeIDs);
					adults = await getPax("Adults", inhouseDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getPax("Child1", inhouseDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getPax("Child2", inhouseDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getPax("Child3", inhouseDateStr, mDateArray[i], pProductTypeIDs);
					}

					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					mCol++;

					// record total In-House data
					totRoomInhouse += room;
					totAdultsInhouse += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1Inhouse += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2Inhouse += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3Inhouse += child3;

					// Advances to the next date row; after the last date, mRow points at the row
					// that receives the totals.
					mRow++;
				}
			}

			//record totals at the bottom of the report.. move to next row
			mCol = 1;
			// The totals row follows the same column pattern as the data rows, including the
			// spacer after each group. mRow is not advanced afterwards, so the conference
			// section's two increments decide the gap.
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, mCol++, "Totals");
			mExcelView.setCellValue(mRow, mCol++, totRoomArrivals);
			mExcelView.setCellValue(mRow, mCol++, totAdultsArrivals);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1Arrivals);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2Arrivals);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3Arrivals);

			//concat (c# skipping)using that column
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, totRoomStayOvers);
			mExcelView.setCellValue(mRow, mCol++, totAdultsStayOvers);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1StayOvers);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2StayOvers);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3StayOvers);

			//concat (c# skipping)using that column
			mCol++;


			mExcelView.setCellValue(mRow, mCol++, totRoomDepartures);
			mExcelView.setCellValue(mRow, mCol++, totAdultsDepartures);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1Departures);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2Departures);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3Departures);

			//concat (c# skipping)using that column
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, totRoomInhouse);
			mExcelView.setCellValue(mRow, mCol++, totAdultsInhouse);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1Inhouse);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2Inhouse);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3Inhouse);

			// All accumulators are cleared so the conference totals do not include accommodation
			// counts.
			room = child1 = child2 = child3 = adults = 0;
			totRoomArrivals = totAdultsArrivals = totChild1Arrivals = totChild2Arrivals = totChild3Arrivals = 0;
			totRoomStayOvers = totAdultsStayOvers = totChild1StayOvers = totChild2StayOvers = totChild3StayOvers = 0;
			totRoomDepartures = totAdultsDepartures = totChild1Departures = totChild2Departures = totChild3Departures = 0;
			totRoomInhouse = totAdultsInhouse = totChild1Inhouse = totChild2Inhouse = totChild3Inhouse = 0;

			//**********************************************************************
			// Conference
			//**********************************************************************

			// cursor, col, row
			mRow++;
			mRow++;
			mCol = 1;
			// The conference title row is bolded but not added to the column-headers range.
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, mCol++, "Conference");
			mExcelView.setCellValue(mRow, mCol++, "Arrivals");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, "StayOvers");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;
			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Departures");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;
			mCol++;
			// Writes In-House on the title row and moves mRow on in one step, the same effect as
			// the row variable used in the accommodation headings.
			mExcelView.setCellValue(mRow++, mCol++, "In-House");

			mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mCol++;
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mCol++;

			mCol = 1;
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, mCol++, "Date");
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");
			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				// Here the text format is applied to the single heading cell, not to the whole
				// column.
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}

			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");

			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}


			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");
			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}

			mCol++;
			mExcelView.setCellValue(mRow, mCol++, "Rooms");
			mExcelView.setCellValue(mRow, mCol++, "Adults");
			if (hasChild(GarletorCache.ActiveVenue.Child1Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child1Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child2Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child2Text);
			}

			if (hasChild(GarletorCache.ActiveVenue.Child3Text))
			{
				mExcelView.setCellFormatText(mRow, mCol);
				mExcelView.setCellValue(mRow, mCol++, GarletorCache.ActiveVenue.Child3Text);
			}

			// Moves past the conference heading rows to the first conference date row.
			mRow++;

			//get quantity of main dates
			getDates(mStartDate, mEndDate);

			//get data against dates
			if (mDateArray != null)
			{
				// Same per-date structure as the accommodation loop, but every query is made with
				// the conference flag set.
				for (int i = 0; i < mDateArray.Length; i++)
				{
					child3 = child2 = child1 = adults = room = 0;
					// true selects reservations with IsConfRoom true; IsConference is still
					// required to be false inside the query.
					room = await getRooms(mDateArray[i], RoomType.Arrive, true, pProductTypeIDs);
					// getConfPax runs getAllPax with pConference true, matching the room count
					// filter above.
					adults = await getConfPax("Adults", arrivalDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getConfPax("Child1", arrivalDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getConfPax("Child2", arrivalDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getConfPax("Child3", arrivalDateStr, mDateArray[i], pProductTypeIDs);
					}

					// record data in excel
					mCol = 1;
					mExcelView.setCellValue(mRow, mCol++, mDateArray[i].ToString());
					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					//concat (c# skipping)using that column
					mCol++;

					// record total Arrivals data
					totRoomArrivals += room;
					totAdultsArrivals += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1Arrivals += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2Arrivals += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3Arrivals += child3;


					child3 = child2 = child1 = adults = room = 0;
					room = await getRooms(mDateArray[i], RoomType.StayOver, true, pProductTypeIDs);
					adults = await getConfPax("Adults", stayoverDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getConfPax("Child1", stayoverDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getConfPax("Child2", stayoverDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getConfPax("Child3", stayoverDateStr, mDateArray[i], pProductTypeIDs);
					}

					// record data in excel
					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					// Unlike the accommodation loop, no spacer step follows the stay-over values
					// here; the spacer is skipped before the departure values are written.
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					// record total StayOvers data
					totRoomStayOvers += room;
					totAdultsStayOvers += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1StayOvers += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2StayOvers += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3StayOvers += child3;


					child3 = child2 = child1 = adults = room = 0;
					room = await getRooms(mDateArray[i], RoomType.Depart, true, pProductTypeIDs);
					adults = await getConfPax("Adults", departureDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getConfPax("Child1", departureDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getConfPax("Child2", departureDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getConfPax("Child3", departureDateStr, mDateArray[i], pProductTypeIDs);
					}

					// record data in excel
					mCol++;
					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					// record total Departures data
					totRoomDepartures += room;
					totAdultsDepartures += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1Departures += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2Departures += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3Departures += child3;


					child3 = child2 = child1 = adults = room = 0;
					room = await getRooms(mDateArray[i], RoomType.InHouse, true, pProductTypeIDs);
					adults = await getConfPax("Adults", inhouseDateStr, mDateArray[i], pProductTypeIDs);

					if (hasChild(GarletorCache.ActiveVenue.Child1Text))
					{
						child1 = await getConfPax("Child1", inhouseDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child2Text))
					{
						child2 = await getConfPax("Child2", inhouseDateStr, mDateArray[i], pProductTypeIDs);
					}

					if (hasChild(GarletorCache.ActiveVenue.Child3Text))
					{
						child3 = await getConfPax("Child3", inhouseDateStr, mDateArray[i], pProductTypeIDs);
					}

					// record data in excel
					mCol++;
					mExcelView.setCellValue(mRow, mCol++, room);
					mExcelView.setCellValue(mRow, mCol++, adults);
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, child1);
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, child2);
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, child3);

					// record total In-House data
					totRoomInhouse += room;
					totAdultsInhouse += adults;
					if (hasChild(GarletorCache.ActiveVenue.Child1Text)) totChild1Inhouse += child1;
					if (hasChild(GarletorCache.ActiveVenue.Child2Text)) totChild2Inhouse += child2;
					if (hasChild(GarletorCache.ActiveVenue.Child3Text)) totChild3Inhouse += child3;

					// After the final date, mRow is the row for the conference totals.
					mRow++;
				}
			}

			//record totals at the bottom of the report.. move to next row
			mCol = 1;
			// Conference totals row; its last write leaves mCol one past the last used column, and
			// the formatting loop below relies on that.
			mExcelView.setRowFontBold(mRow);
			mExcelView.setCellValue(mRow, mCol++, "Totals");
			mExcelView.setCellValue(mRow, mCol++, totRoomArrivals);
			mExcelView.setCellValue(mRow, mCol++, totAdultsArrivals);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1Arrivals);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2Arrivals);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3Arrivals);

			//concat (c# skipping)using that column
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, totRoomStayOvers);
			mExcelView.setCellValue(mRow, mCol++, totAdultsStayOvers);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1StayOvers);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2StayOvers);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3StayOvers);

			//concat (c# skipping)using that column
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, totRoomDepartures);
			mExcelView.setCellValue(mRow, mCol++, totAdultsDepartures);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1Departures);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2Departures);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3Departures);

			//concat (c# skipping)using that column
			mCol++;

			mExcelView.setCellValue(mRow, mCol++, totRoomInhouse);
			mExcelView.setCellValue(mRow, mCol++, totAdultsInhouse);
			if (hasChild(GarletorCache.ActiveVenue.Child1Text)) mExcelView.setCellValue(mRow, mCol++, totChild1Inhouse);
			if (hasChild(GarletorCache.ActiveVenue.Child2Text)) mExcelView.setCellValue(mRow, mCol++, totChild2Inhouse);
			if (hasChild(GarletorCache.ActiveVenue.Child3Text)) mExcelView.setCellValue(mRow, mCol++, totChild3Inhouse);

			// Uses the final mCol as the right edge, so every column from 2 up to the last
			// In-House column gets the same width, centring and text format. Example with two
			// child labels: mCol ends at 21, so columns 2 to 20 are formatted.
			for (int i = 2; i < mCol; i++)
			{
				mExcelView.setColWidth(i, 12);
				mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Center);
				mExcelView.setColFormatText(i);
			}
		}

		/// <summary>
		/// Fills mDateArray with one midnight DateTime per day from start to end inclusive, and
		/// stores the bounds and day count in the shared fields.
		/// </summary>
		private void getDates(DateTime pStartDate, DateTime pEndDate)
		{
			mStartDate = pStartDate;
			mEndDate = pEndDate;

			// Only the date parts are compared, so the 23:59:59 end time does not add a day.
			// Example: 3 May to 5 May gives 2 + 1 = 3 days.
			mPeriod = (mEndDate.Date - mStartDate.Date).Days + 1;

			if (mPeriod >= 0)
			{
				// Zero days arise when the end date is one day before the start date; the array
				// then holds just the start date. A negative count leaves mDateArray unchanged.
				if (mPeriod == 0)
				{
					mDateArray = new DateTime[1];
					mDateArray[0] = mStartDate.Date;
				}
				else
				{
					mDateArray = new DateTime[mPeriod];

					for (int i = 0; i < mPeriod; i++)
					{
						// Each entry is the start date plus i days, truncated to midnight.
						mDateArray[i] = mStartDate.AddDays(i).Date;
					}
				}
			}
		}

		/// <summary>
		/// Returns the number of active, non-no-show, non-conference reservations for the active
		/// venue on a given date. Reservations whose status ID is 5 are excluded. The pConference
		/// flag is matched against IsConfRoom, and the pRoomType value selects the date condition.
		/// </summary>
		private async Task<int> getRooms(DateTime pDate, RoomType pRoomType, bool pConference, List<int> pProductTypeIDs)
		{
			var room = 0;
			string str;
			// A non-null list restricts the count to products whose ProductTypeID is in the list,
			// through a join to the products table; null counts every product.
			if (pProductTypeIDs != null)
			{
				var strIDs = string.Join(",", pProductTypeIDs);
				// Boolean values come from DatabaseHandler.SQLBoolean, and the venue ID and
				// product IDs are formatted into the SQL text; only the date goes in as a
				// parameter.
				str = string.Format(@"
					SELECT COUNT(ReservationID)
					FROM SdReservations R WITH (NOLOCK)
					INNER JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = R.ProductID
					WHERE R.IsActive={0}
					AND R.IsConference={1}
					AND R.IsConfRoom={2}
					AND R.NoShow={3}
					AND R.VenueID={4}
					AND R.ReservationStatusID <>{5}
					AND P.ProductTypeID in ({6})
				", DatabaseHandler.SQLBoolean(true), DatabaseHandler.SQLBoolean(false),
					DatabaseHandler.SQLBoolean(pConference), DatabaseHandler.SQLBoolean(false), GarletorCache.ActiveVenue.VenueID,
					5
					, strIDs);
			}
			else
			{
				str = string.Format(@"
					SELECT COUNT(ReservationID)
					FROM SdReservations WITH (NOLOCK)
					WHERE IsActive={0}
					AND IsConference={1}
					AND IsConfRoom={2}
					AND NoShow={3}
					AND VenueID={4}
					AND ReservationStatusID <>{5}
				", DatabaseHandler.SQLBoolean(true), DatabaseHandler.SQLBoolean(false), DatabaseHandler.SQLBoolean(pConference)
					, DatabaseHandler.SQLBoolean(false), GarletorCache.ActiveVenue.VenueID, 5);
			}

			// The date condition is appended after the WHERE clause built above, so every case
			// begins with AND. A RoomType value without a case would add no date filter.
			switch (pRoomType)
			{
				case RoomType.Arrive:
					str += " AND DateArrival = @Date";
					break;
				case RoomType.Depart:
					str += " AND DateDepart = @Date";
					break;
				case RoomType.InHouse:
					str += " AND DateArrival <= @Date AND DateDepart > @Date ";
					break;
				case RoomType.StayOver:
					str += " AND DateArrival < @Date AND DateDepart > @Date ";
					break;
			}

			// A single @Date parameter is shared by every date condition in the query, whichever
			// one was appended.
			var dbParams = new List<DBParam>();
			var param = new DBParam();
			param.Name = "@Date";
			param.DBType = DbType.DateTime;
			param.Value = pDate;
			dbParams.Add(param);

			// The first column of the last row read is kept; a COUNT query returns one row.
			var reader = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(str, dbParams));
			foreach (DataRow row in reader.Rows)
			{
				if (row[0] != DBNull.Value)
				{
					room = (int)row[0];
				}
			}

			return room;
		}

		/// <summary>
		/// A venue child label that is null or empty means that child category is not reported, so
		/// no heading, query or value is produced for it.
		/// </summary>
		private bool hasChild(string pChildText)
		{
			if (string.IsNullOrEmpty(pChildText))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Accommodation pax sum: getAllPax with the conference flag false.
		/// </summary>
		private async Task<int> getPax(string pDBFieldName, string pDateString, DateTime pDate, List<int> pProductTypeIDs)
		{
			return await getAllPax(pDBFieldName, pDateString, pDate, false, pProductTypeIDs);
		}

		/// <summary>
		/// Sums the column named by pDBFieldName over active, non-no-show, non-conference
		/// reservations of the active venue that match the pDateString condition. pConference is
		/// matched against IsConfRoom. Unlike getRooms, no ReservationStatusID condition is
		/// applied.
		/// </summary>
		private async Task<int> getAllPax(string pDBFieldName, string pDateString, DateTime pDate, bool pConference, List<int> pProductTypeIDs)
		{
			var pax = 0;
			string str;
			// A non-null list joins to the products table and keeps only the listed
			// ProductTypeIDs; null sums across all products.
			if (pProductTypeIDs != null)
			{
				var strIDs = string.Join(",", pProductTypeIDs);
				// Both the column name and the date fragment are placed directly into the SQL
				// text, so they must be names and conditions written by this class.
				str = string.Format(@"
					SELECT SUM({0})
					FROM SdReservations R WITH (NOLOCK)
					INNER JOIN GarletorProducts p WITH (NOLOCK) ON P.ProductID = R.ProductID
					WHERE 
					{1} 
					AND R.IsActive={2}
					AND IsConference={3}
					AND IsConfRoom={4}
					AND NoShow={5} 
					AND R.VenueID={6}
					AND P.ProductTypeID in ({7});
				", pDBFieldName, pDateString, DatabaseHandler.SQLBoolean(true), DatabaseHandler.SQLBoolean(false),
					DatabaseHandler.SQLBoolean(pConference), DatabaseHandler.SQLBoolean(false), GarletorCache.ActiveVenue.VenueID, strIDs);
			}
			else
			{
				// The unfiltered form builds the same conditions by concatenation, with the date
				// fragment first after WHERE.
				str = "SELECT SUM( " + pDBFieldName + " ) FROM SdReservations WITH (NOLOCK) WHERE "
				+ pDateString + " AND IsActive="
				+ DatabaseHandler.SQLBoolean(true)
				+ " AND IsConference=" + DatabaseHandler.SQLBoolean(false)
				+ " AND IsConfRoom=" + DatabaseHandler.SQLBoolean(pConference)
				+ " AND NoShow=" + DatabaseHandler.SQLBoolean(false)
				+ " AND VenueID=" + GarletorCache.ActiveVenue.VenueID.ToString();
			}

			// The date fragments all refer to @Date, so the single parameter here serves whichever
			// fragment was passed in.
			var dbParams = new List<DBParam>();
			var param = new DBParam();
			param.Name = "@Date";
			param.DBType = DbType.DateTime;
			param.Value = pDate;
			dbParams.Add(param);

			// SUM returns NULL when no reservation matches; the DBNull check then leaves pax at 0.
			var reader = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(str, dbParams));
			foreach (DataRow row in reader.Rows)
			{
				if (row[0] != DBNull.Value)
				{
					pax = (int)row[0];
				}
			}

			return pax;
		}

		/// <summary>
		/// Conference pax sum: getAllPax with the conference flag true, which selects reservations
		/// with IsConfRoom true.
		/// </summary>
		private async Task<int> getConfPax(string pDBFieldName, string pDateString, DateTime pDate, List<int> pProductTypeIDs)
		{
			return await getAllPax(pDBFieldName, pDateString, pDate, true, pProductTypeIDs);
		}
	}
}
