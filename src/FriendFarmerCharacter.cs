/*
 * Drives the visiting friend character: it is told which plot it visits and which picture to show,
 * then sends a heart particle from its own position to that plot's ingredient.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

 using UniRx;
 using Zenject;


	public class FriendFarmerCharacter : MonoBehaviour{
	private PlotManager m_pm;
    //holds up behaviours for the friend farmers that are in game

    
	public Image ProfilePicture;

	public FriendFarmerManager m_ffm;

	[Inject]
	private GameService game;


        [Inject]
		protected readonly GameInstantiator instantiator;


		public GameObject HeartParticle;
		public Transform Position;
		public Transform ParticleParent;

    /// <summary>
    /// Call this before SpawnHeart; the sprite may be null when no usable picture was loaded.
    /// </summary>
    public void SetupCharacter(PlotManager pm, Sprite s){
        this.m_pm = pm;
        this.ProfilePicture.sprite = s;
    }

    public void SpawnHeart(){
  
            // No heart is sent if no plot was set or the plot has since left game.Plots.
            if(this.m_pm != null && game.Plots.ContainsKey(this.m_pm.Data.Name)){
                this.SlerpParticlesToWorld(this.HeartParticle, this.m_pm.m_ingredient.transform, this.m_pm.Data.Name);
            }
    }
			/// <summary>
			/// The copy is parented under ParticleParent and left inactive, then SlerpHeartParticle
			/// moves it from Position to the target over 0.5, carrying the plot name and manager.
			/// </summary>
			private void SlerpParticlesToWorld(GameObject particle, Transform t, string plotName){
				var addParticle = instantiator.Instantiate(particle);
				addParticle.transform.SetParent(ParticleParent, false);
				addParticle.SetActive(false);
				var heart = addParticle.GetComponent<SlerpHeartParticle>();
				heart.SlerpHeartParticles(Position.position, t.position, 0.5f, plotName, m_ffm);
			}

    }
