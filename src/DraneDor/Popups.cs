/*
 * Keeps a list of Popup windows, one per call id, and forwards display, phone, contact and close
 * requests to the matching Popup. Requests for an unknown id do nothing. Add and Reposition stack
 * the popups upward from the height of the first screen's working area, using each popup's top.
 * Access to the list is guarded by locking on this instance.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DaldarenComLib;
using Microsoft.Office.Interop.Outlook;
using System.DirectoryServices;

namespace DraneDor
{
	public class Popups
	{
		private DaldarenComLib.RanCom rancom;
		/// <summary>
		/// Passed to each Popup when Add creates it, so it must be set before Add for that popup to
		/// receive it.
		/// </summary>
		public Microsoft.Office.Interop.Outlook.Application outlookObject;
		private Settings settings;
		private ArrayList popups = new ArrayList();

		public Popups( RanCom r, Settings s )
		{
			rancom = r;
			settings = s;
		}

		public void CleanUp()
		{
			rancom = null;
		}

		public void Add( int call_id )
		{
			lock(this)
			{
				// A repeated Add for the same call id is ignored, so each id has at most one
				// popup.
				if( FindPopup(call_id)!=null )
					return;

				int distance_from_bottom = System.Windows.Forms.Screen.AllScreens[0].WorkingArea.Height;

				// Takes the smallest top among existing popups, or the screen height when there
				// are none. For example, with height 1040 and tops 900 and 760, the new popup gets
				// 760.
				foreach( Popup p in popups )
				{
					if( p.GetTop()<distance_from_bottom )
						distance_from_bottom = p.GetTop();
				}

				Popup popup = new Popup( distance_from_bottom, this, call_id, rancom, outlookObject, settings );
				popups.Add( popup );
				Log.WriteLine("Call was added to popups with id=" + call_id + " Num of popups=" + popups.Count,DraneDor.LogLevel.DEBUG);
			}
		}

		public void Display( int call_id )
		{
			Popup p = FindPopup( call_id );
			if( p!=null )
				p.Display();
		}

		public string GetPhone( int call_id )
		{
			Log.WriteLine("Looking for call with id=" + call_id + " in popups...",DraneDor.LogLevel.DEBUG);
			Popup p = FindPopup( call_id );
			if( p!=null )
			{
				Log.WriteLine("Call was FOUND with id=" + call_id , DraneDor.LogLevel.DEBUG);
				return p.Phone;
			}
			else
			{
				Log.WriteLine("Call was NOT FOUND with id=" + call_id , DraneDor.LogLevel.DEBUG);
				// An unknown id yields an empty string rather than null.
				return "";
			}
		}

		public void CloseAt( int call_id, DateTime closeAt )
		{
			Popup p = FindPopup( call_id );
			if( p!=null )
				p.CloseAt(closeAt);
		}

		public void SetPhone( int call_id, string phone_dialable )
		{
			Popup p = FindPopup( call_id );
			if( p!=null )
				p.SetPhone(phone_dialable);
		}

		public void SetContact( int call_id, Microsoft.Office.Interop.Outlook.ContactItem c, string phone_dialable )
		{
			Popup p = FindPopup( call_id );
			if( p!=null )
				p.SetContact(c, phone_dialable);
		}

		public void SetContactFromAD( int call_id, System.DirectoryServices.SearchResult sr, string phone_dialable )
		{
			Popup p = FindPopup( call_id );
			if( p!=null )
				p.SetContactFromAD(sr, phone_dialable);
		}

		public void Close( int call_id )
		{
			Popup p = FindPopup( call_id );
			if( p!=null )
				p.Close();
		}

		public void Demo()
		{
		}

		public void RemovePopup( int call_id )
		{
			// FindPopup releases its lock before the removal lock is taken again.
			Popup p = FindPopup(call_id);
			if( p!=null )
			{
				lock(this)
				{
					popups.Remove(p);
				}
			}
			Log.WriteLine("Call was removed from popups with id=" + call_id + " Num of popups=" + popups.Count,DraneDor.LogLevel.DEBUG);
		}

		public void Reposition()
		{
			int distance_from_bottom = System.Windows.Forms.Screen.AllScreens[0].WorkingArea.Height;

			lock(this)
			{
				// Each popup gets the previous popup's top, so they restack in list order after a
				// removal.
				foreach( Popup p in popups )
				{
					p.Reposition(distance_from_bottom);
					distance_from_bottom = p.GetTop();
				}
			}
		}

		private Popup FindPopup( int call_id )
		{
			lock(this)
			{
				Log.WriteLine("Try to find call with call_id=" + call_id + " in popups collection. Num of popups=" + popups.Count, DraneDor.LogLevel.DEBUG);
				foreach( Popup p in popups )
				{
					if( p.CallID == call_id )
						return p;
				}
			}
			return null;
		}

		private int GenerateUniqueID()
		{
			lock(this)
			{
				// Returns the smallest non-negative id not in use. For ids {0,1,3}, it returns 2.
				for( int i=0; i<Int32.MaxValue; i++ )
				{
					bool found = false;
					foreach( Popup p in popups )
					{
						if( p.CallID == i )
						{
							found = true;
							break;
						}
					}
					if( !found )
						return i;
				}
			}
			return 0;
		}
	}
}
