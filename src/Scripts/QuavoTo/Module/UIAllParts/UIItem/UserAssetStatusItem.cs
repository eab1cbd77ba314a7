/*
 * Status row showing the user's point, ticket and ruby balances, polled every frame from
 * UserDataManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
	public class UserAssetStatusItem : GNUIComponent
	{
		[SerializeField]
		Text m_Point;
		[SerializeField]
		Text m_Ticket;
		[SerializeField]
		Text m_Ruby;
		
		/// <summary>
		/// Cached balances. Start sets them to -1 so the first Update that finds a UserStatus
		/// writes all three texts.
		/// </summary>
		private int m_pointNum;
		private int m_ticketNum;
		private int m_rubyNum;

		public void OnClick()
        {
        }

		void Update()
		{
			if(SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus == null)
			{
				return;
			}
			// Each text is rewritten only when its balance differs from the cached value.
			if(m_pointNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point)
			{
				m_pointNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Point;
				SetPoint(m_pointNum);
			}
			if(m_ticketNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum)
			{
			    m_ticketNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.TicketNum;
			    SetTicket(m_ticketNum);
			}
			if(m_rubyNum != SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby)
			{
			    m_rubyNum = SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.Ruby;
			    SetRuby(m_rubyNum);
			}
		}

		void Start()
		{
		    m_pointNum = -1;
		    m_ticketNum = -1;
		    m_rubyNum = -1;
		
			// The texts stay blank until UserStatus exists.
			m_Point.text = string.Empty;
			m_Ticket.text = string.Empty;
			m_Ruby.text = string.Empty;
		}
		
		public override void Init ()
		{
			base.Init();
		}
		
		private void SetPoint(int point)
		{
			// For example, 150 points show "150pt"; tickets and rubies show in the form "x 3",
			// with no number formatting.
			m_Point.text = point + "pt";
		}
		
		private void SetTicket(int ticket)
		{
			m_Ticket.text = "x " + ticket;
		}
		
		private void SetRuby(int ruby)
		{
			m_Ruby.text = "x " + ruby;
		}
	}
}
