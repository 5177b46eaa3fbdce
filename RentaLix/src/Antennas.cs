/*
 * Bridges the app's SingulationControl and the reader SDK's singulation settings through
 * AppEngineAndroid. GetSingulationControl reads the SDK object and translates session, inventory
 * state and SL flag into the app's own enums. SetSingulationControl translates them back and
 * writes the whole SDK object to the engine. The SingulationControl property ties the two
 * together: it caches the first read and pushes every assignment to the reader before caching it.
 */
using System;
using Com.Zebra.Rfid.Api3;

namespace RentaLix
{
    public class Antennas
    {
		private AppEngineAndroid appEngineAndroid;
		private int id;
	    private SingulationControl singulationControl;

		internal Antennas(AppEngineAndroid appEngineAndroid)
		{
			this.appEngineAndroid = appEngineAndroid;
		}


		public SingulationControl SingulationControl
		{
			get
			{
				// The reader is queried only on the first get. Later gets return the cached
				// object, so changes made directly through the engine afterwards are not seen
				// here.
				if (singulationControl == null)
				{
					singulationControl = GetSingulationControl();
				}
				return singulationControl;
			}
			set
			{
				// The write to the reader comes first, so if that call throws, the cache keeps its
				// previous value.
				SetSingulationControl(value);
				singulationControl = value;
			}
		}
		internal SingulationControl GetSingulationControl()
		{
			// Any SDK value that matches no branch below leaves the corresponding field at its
			// default value.
			SingulationControl singulationControl = new SingulationControl();
			Com.Zebra.Rfid.Api3.Antennas.SingulationControl singulationSDKControl = appEngineAndroid.GetSingulationConfiguration();

			if (singulationSDKControl.Session == SESSION.SessionS0)
			{
				singulationControl.Session = Session.SESSION_S0;
			}
			else if (singulationSDKControl.Session == SESSION.SessionS1)
			{
				singulationControl.Session = Session.SESSION_S1;
			}
			else if (singulationSDKControl.Session == SESSION.SessionS2)
			{
				singulationControl.Session = Session.SESSION_S2;
			}
			else if (singulationSDKControl.Session == SESSION.SessionS3)
			{
				singulationControl.Session = Session.SESSION_S3;
			}

			singulationControl.TagPopulation = singulationSDKControl.TagPopulation;

			if (singulationSDKControl.Action.InventoryState == INVENTORY_STATE.InventoryStateA)
			{
				singulationControl.State = InventoryState.INVENTORYSTATE_A;
			}
			else if (singulationSDKControl.Action.InventoryState == INVENTORY_STATE.InventoryStateB)
			{
				singulationControl.State = InventoryState.INVENTORYSTATE_B;
			}
			else if (singulationSDKControl.Action.InventoryState == INVENTORY_STATE.InventoryStateAbFlip)
			{
				singulationControl.State = InventoryState.INVENTORYSTATE_AB_FLIP;
			}


			if (singulationSDKControl.Action.SLFlag == SL_FLAG.SlFlagAsserted)
			{
				singulationControl.SelectedFlag = SLFlag.SLFLAG_ASSERTED;
			}
			else if (singulationSDKControl.Action.SLFlag == SL_FLAG.SlFlagDeasserted)
			{
				singulationControl.SelectedFlag = SLFlag.SLFLAG_DEASSERTED;
			}
			else if (singulationSDKControl.Action.SLFlag == SL_FLAG.SlAll)
			{
				singulationControl.SelectedFlag = SLFlag.SLFLAG_ALL;
			}
			return singulationControl;
		}


		internal void SetSingulationControl(SingulationControl singulation)
		{

			// Starting from the reader's current SDK object means two things keep what the reader
			// already had: fields not touched below, and any enum value that matches no branch.
			Com.Zebra.Rfid.Api3.Antennas.SingulationControl singulationSDKControl = appEngineAndroid.GetSingulationConfiguration();

			if (singulation.Session == Session.SESSION_S0)
			{
				singulationSDKControl.Session = SESSION.SessionS0;
			}
			else if (singulation.Session == Session.SESSION_S1)
			{
				singulationSDKControl.Session = SESSION.SessionS1;
			}
			else if (singulation.Session == Session.SESSION_S2)
			{
				singulationSDKControl.Session = SESSION.SessionS2;
			}
			else if (singulation.Session == Session.SESSION_S3)
			{
				singulationSDKControl.Session = SESSION.SessionS3;
			}

			// This is a narrowing conversion, so a population outside the short range wraps; for
			// example, 40000 becomes -25536.
			singulationSDKControl.TagPopulation = (short)(singulation.TagPopulation);

			if (singulation.State == InventoryState.INVENTORYSTATE_A)
			{
				singulationSDKControl.Action.InventoryState = INVENTORY_STATE.InventoryStateA;
			}
			if (singulation.State == InventoryState.INVENTORYSTATE_B)
			{
				singulationSDKControl.Action.InventoryState = INVENTORY_STATE.InventoryStateB;
			}
			if (singulation.State == InventoryState.INVENTORYSTATE_AB_FLIP)
			{
				singulationSDKControl.Action.InventoryState = INVENTORY_STATE.InventoryStateAbFlip;
			}


			if (singulation.SelectedFlag == SLFlag.SLFLAG_ASSERTED)
			{
				singulationSDKControl.Action.SLFlag = SL_FLAG.SlFlagAsserted;
			}
			else if (singulation.SelectedFlag == SLFlag.SLFLAG_DEASSERTED)
			{
				singulationSDKControl.Action.SLFlag = SL_FLAG.SlFlagDeasserted;
			}
			else if (singulation.SelectedFlag == SLFlag.SLFLAG_ALL)
			{
				singulationSDKControl.Action.SLFlag = SL_FLAG.SlAll;
			}

			// The modified object is handed back whole. Calling this method directly does not
			// update the cached value behind the SingulationControl property.
			appEngineAndroid.SetSingulationConfiguration(singulationSDKControl);

		}
	}
}
