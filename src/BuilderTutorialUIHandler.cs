/*
 * Toggles builder UI elements in step with the tutorial. Starting hides the accept, delete and
 * paint-and-build containers and every power bar except steering. Each stage change for the R_Wing
 * requirement reveals the speed bar. Completion restores the containers, reveals the firepower bar
 * and asks the paint button's marker to show after one second. None of these methods checks
 * tutorial state, so the caller decides their order.
 */
using System;
using FullInspector;
using LinqTools;
using UnityEngine.UI;
using UnityEngine;

public class BuilderTutorialUIHandler : MonoBehaviour
{
	// UI Control
	public GameObject m_ContainerAccept;
	public GameObject m_ContainerDelete;
	public GameObject m_ContainerPaintAndBuild;
	public Button m_ButtonPaint;
	public ModelStatsController m_StatsController;
	
	
	public void TutorialStarted()
	{
		this.m_ContainerAccept.SetActive( false );
		this.m_ContainerPaintAndBuild.SetActive( false );
		this.m_ContainerDelete.SetActive( false );
		
		this.m_StatsController.EnableAllPowerBars( false );
		
		PowerBar bar = this.m_StatsController.GetPowerBarWithRelationTo( PowerBar.RelatedTo.STEERING );
		if (bar != null)
		{
			bar.gameObject.SetActive( true );
		}
	}
	
	public void TutorialCompleted()
	{
		this.m_ContainerAccept.SetActive( true );
		this.m_ContainerPaintAndBuild.SetActive( true );
		this.m_ContainerDelete.SetActive( true );
		
		this.m_ButtonPaint.GetComponent<ButtonMarker>().ShowAfter( 1f );
		
		PowerBar bar = this.m_StatsController.GetPowerBarWithRelationTo( PowerBar.RelatedTo.FIREPOWER );
		if (bar != null)
		{
			bar.gameObject.SetActive( true );
		}
	}
	
	public void TutorialStageChange( BuilderTutorialProgress btp )
	{
		// Runs on every progress update for that requirement, not only the last one, so the speed
		// bar appears with the first wing attached.
		if (btp.requirement.segmentType.Equals( ModelSegmentType.R_Wing ))
		{
			PowerBar bar = this.m_StatsController.GetPowerBarWithRelationTo( PowerBar.RelatedTo.SPEED );
			if (bar != null)
			{
				bar.gameObject.SetActive( true );
			}
		}
	}
}
