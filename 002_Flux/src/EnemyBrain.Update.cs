/*
 * Runs one enemy's per-frame update. It first skips frames while the game is paused and freezes
 * the enemy during hit-pause. Then it does housekeeping shared by every status: charge-attack
 * freezing, sprite effect frames, nudge decay, merging a computed nav path, and buff and death
 * timers. A large branch on currentStatus then acts as the state machine for dead, dying,
 * knockdown arcs, floored, executing, kneeling, grappling, falling, sliding, leaping and
 * navigating or attacking. Many branches return early, which also skips the camera clamping,
 * first-on-screen notification and developer label handling at the end.
 */
using UnityEngine;
using UnityEngine.AI;
using Rewired;
using DarkTonic.MasterAudio;
using PathologicalGames;
using Spine;

public partial class EnemyBrain : MonoBehaviour {

	/// <summary>
	/// Several branches below return early, so the code after the status branch runs only on frames
	/// that fall through to it.
	/// </summary>
	protected virtual void Update () {
		// Nothing advances while the pause menu is open, a MessagePopup exists or the Spine
		// animation is not valid. Timers, hit-pause and death timing all stand still.
		if(GlobalVariables.pauseMenuActive || SceneManagerResource<MessagePopup>.Exists || !enemyAnimation.spineAnimation.valid) {
			return;
		}
		
		// Hit-pause freezes the enemy. While pauseTime is positive it counts down on the enemy's
		// own time scale and the frame ends here. A thrown body that hits something sets it to at
		// least 0.2.
		if(pauseTime > 0) {
			pauseTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			
			// The pause is dropped at once during global or per-scale slowdown, once dead, or when
			// tweening without the knocked-down animation playing. In those cases the frozen frame
			// would otherwise stack on slow motion or stall the arc.
			if(SingletonResource<SlowdownManager>.Instance.IsSlow(TimeScaleType.Global) || SingletonResource<SlowdownManager>.Instance.IsSlow(currentTimeScaleType) ||
				(currentStatus == ActionStatus.Dead) ||
				((currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2) && (string.IsNullOrEmpty(knockedDownAnimName) || !enemyAnimation.IsPlaying(knockedDownAnimName)))) {
				pauseTime = 0f;
			}
			
			// The animation speed follows pauseTime. It is 0 while paused and goes back to 1 on
			// the frame the pause ends or is cancelled.
			if(pauseTime > 0f && enemyAnimation != null) {
				enemyAnimation.TimeScale = 0f;
			} else if(pauseTime <= 0f && enemyAnimation != null) {
				enemyAnimation.TimeScale = 1f;
			}
			
			return;
		}
		
		// This timer uses the plain delta rather than the enemy's time scale. When it runs out it
		// restores the Spine state's own TimeScale.
		if(pauseResetTime > 0f) {
			pauseResetTime -= TimeUtils.deltaTime;
			if(pauseResetTime <= 0f) {
				enemyAnimation.spineAnimation.state.TimeScale = 1f;
			}
		}
		
		// Kill floor: below y = -250 health and lives are zeroed and the enemy is pushed into
		// Dying so the normal death cleanup runs. Dying and Dead are excluded so it fires once.
		if(myTransform.position.y <= -250 && currentStatus != ActionStatus.Dying && currentStatus != ActionStatus.Dead) {
			Debug.Log("Enemy fallen below death floor; DIE!!!!!!");
			vitals.Health = 0f;
			vitals.Lives = 0;
			currentStatus = ActionStatus.Dying;
		}
		
		// This value keeps falling past zero. Standing up sets it to 0.2, which gives a short
		// window of knockdown immunity.
		standupKnockdownImmuneTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
		// Linear decay clamped at zero, for example 10 damage at a falloff of 5 per second reaches
		// 0 after 2 seconds.
		counterAttackDamage = Mathf.Max(0f, counterAttackDamage - counterAttackDamageFalloffSpeed * TimeUtils.GetDeltaTime(currentTimeScaleType));

		// Charge handling is skipped while an action override owns the charging object.
		if(!HasActionOverrideChargingObject()) {
			// A negative chargeTime marks "not charging". It only advances while it is zero or
			// more.
			if(currentAttackData != null && currentAttackData.charged &&
				currentAttackData.chargeDuration > 0) {
				if(currentAttackData.chargeTime >= 0) {
					currentAttackData.chargeTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
				}

				// Case 1: frozen and the charge is complete (or the enemy is dead), so the
				// animation resumes. Case 2: running with 0 <= chargeTime < chargeDuration, so the
				// wind-up pose is frozen. Case 3: frozen with chargeTime negative, so it resumes.
				// Example: duration 1, chargeTime 0.4 holds the pose, and reaching 1.0 releases
				// it.
				if(enemyAnimation.spineAnimation.state.TimeScale == 0f &&
					(currentAttackData.chargeTime >= currentAttackData.chargeDuration || vitals.IsDead) ) {

					enemyAnimation.spineAnimation.state.TimeScale = 1f;
					chargeUpPromptId = string.Empty;
				} else if(enemyAnimation.spineAnimation.state.TimeScale > 0f && currentAttackData.chargeTime >= 0f &&
					currentAttackData.chargeTime < currentAttackData.chargeDuration) {

					enemyAnimation.spineAnimation.state.TimeScale = 0f;
				} else if(enemyAnimation.spineAnimation.state.TimeScale == 0f && currentAttackData.chargeTime < 0f) {
					enemyAnimation.spineAnimation.state.TimeScale = 1f;
				}
			} else if(vitals.IsDead || (currentAttackData == null || currentAttackData.chargeTime < 0)) {
				enemyAnimation.spineAnimation.state.TimeScale = 1f;

				if(!string.IsNullOrEmpty(chargeUpPromptId)) {
					SingletonResource<PromptManager>.Instance.DestroyPrompt(chargeUpPromptId);
					chargeUpPromptId = string.Empty;
				}
			}
		}
		
		//sprite effect animations
		if(enemyAnimation != null && spriteEffectAnimations.Count > 0) {
			// The index only advances when the current effect is kept, because RemoveAt shifts the
			// next entry into slot i.
			for(int i = 0; i < spriteEffectAnimations.Count; ) {
				if(spriteEffectAnimations[i].animator.gameObject.activeInHierarchy) {
					// Effect time uses the Player-scale delta multiplied by the enemy's Spine
					// TimeScale, so effects freeze along with a frozen charge pose. They are also
					// scaled by their own animSpeed and speedFactor.
					spriteEffectAnimations[i].time += TimeUtils.GetDeltaTime(TimeScaleType.Player) * enemyAnimation.spineAnimation.state.TimeScale *
						spriteEffectAnimations[i].animSpeed * spriteEffectAnimations[i].speedFactor;

					// Example: a 24-frame clip at 12 fps has fullTime 2, so at time 0.5 the frame
					// is floor(24 * 0.25) = 6.
					float fullTime = spriteEffectAnimations[i].animator.CurrentClip.frames.Length / 
						spriteEffectAnimations[i].animator.CurrentClip.fps;
					
					spriteEffectAnimations[i].frame = 
						Mathf.FloorToInt(spriteEffectAnimations[i].animator.CurrentClip.frames.Length * (spriteEffectAnimations[i].time / fullTime));
					
					// The animator is only written when the computed frame actually changes.
					if(spriteEffectAnimations[i].frame != spriteEffectAnimations[i].animator.CurrentFrame) {
						spriteEffectAnimations[i].animator.SetFrame(spriteEffectAnimations[i].frame);
					}
					
					// Once the frame reaches the clip length the effect object is deactivated and
					// removed. Effects whose object was already made inactive elsewhere are
					// removed without being touched.
					if(spriteEffectAnimations[i].frame >= spriteEffectAnimations[i].animator.CurrentClip.frames.Length) {
						spriteEffectAnimations[i].animator.gameObject.SetActive(false);
						spriteEffectAnimations.RemoveAt(i);
					} else {
						i++;
					}
				} else {
					spriteEffectAnimations.RemoveAt(i);
				}
			}
		}
		
		// Only navigation sets a non-zero moveSpeed, and it recomputes it further down each frame.
		if(currentStatus != ActionStatus.Navigating) {
			moveSpeed = 0f;
		}
		
		// The shadow uses its offset transform only while the body lies on or near the ground. In
		// every other status it is switched back each frame.
		if(shadowController != null &&
			currentStatus != ActionStatus.GrapplingGround && currentStatus != ActionStatus.Floored &&
			currentStatus != ActionStatus.Dying && currentStatus != ActionStatus.Dead) {
			shadowController.useOffsetTransform = false;
		}
		
		// The decay is per frame, not per second, and snaps to zero instead of overshooting.
		// Example: magnitude 0.3 with decay 0.1 goes 0.2, 0.1, 0.
		if(nudgeAvoidForceDecay >= targetNudgeVec.magnitude) {
			targetNudgeVec = Vector3.zero;
		} else {
			targetNudgeVec -= targetNudgeVec.normalized * nudgeAvoidForceDecay;
		}
		
		// Smoothing factor dt * 10, clamped to 1. At 60 fps it closes about a sixth of the gap per
		// frame, and at 10 fps or slower it snaps. nudgeVec later bends the walking direction.
		nudgeVec = Vector3.Lerp(nudgeVec, targetNudgeVec, Mathf.Clamp01(TimeUtils.GetDeltaTime(currentTimeScaleType) * 10f));

		// A completed path's corners are appended to navWaypoints and cleared so they are consumed
		// once. Partial or invalid paths are left untouched.
		if(tempNavPath != null && tempNavPath.status == NavMeshPathStatus.PathComplete && tempNavPath.corners.Length > 0) {
			for(int i = 0; i < tempNavPath.corners.Length; i++) {
				navWaypoints.Add(tempNavPath.corners[i]);
			}
			tempNavPath.ClearCorners();
		}
		
		// The agent is tied to the Navigating status only while movement is allowed and no lunge
		// or move lock is running. Otherwise it keeps whatever state other code gave it.
		if(navAgent != null && moveEnabled && canMove && lungeTime <= 0f && moveLockTime <= 0f) {
			navAgent.enabled = currentStatus == ActionStatus.Navigating;
		}
		
		// OnInspiredEnd fires once, on the frame the timer crosses zero, because the timer only
		// decreases while positive.
		if(inspiredTime > 0f) {
			inspiredTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			
			if(inspiredTime <= 0f) {
				OnInspiredEnd();
			}
		}
		
		// Unscaled time, so slowdowns do not stretch it. It resets to zero whenever the enemy is
		// alive again.
		if(vitals != null) {
			if(vitals.IsDead) {
				totalDeathTime += Time.unscaledDeltaTime;
			} else {
				totalDeathTime = 0f;
			}
		}
		
		// Dead: the corpse blinks and is removed after 2 seconds.
		if(currentStatus == ActionStatus.Dead) {
			deadTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			
			// sin(t * 15) changes sign about every 0.21 seconds. deadBlink holds the current phase
			// so renderers and the shadow are only toggled on a change.
			float sin = Mathf.Sin(Time.time * 15f);
			if(sin < 0 && !deadBlink) {
				deadBlink = true;
				
				// blinkRenderers is refilled with all child renderers on the frame Dead is
				// entered.
				for(int r = 0; r < blinkRenderers.Length; r++) {
					blinkRenderers[r].enabled = false;
				}
				
				shadowController.SetRenderingEnabled(false);
			} else if(sin >= 0 && deadBlink) {
				deadBlink = false;
				
				for(int r = 0; r < blinkRenderers.Length; r++) {
					blinkRenderers[r].enabled = true;
				}
				
				shadowController.SetRenderingEnabled(true);
			}
			
			if(!string.IsNullOrEmpty(inspirePromptId)) {
				SingletonResource<PromptManager>.Instance.DestroyPrompt(inspirePromptId);
				inspirePromptId = string.Empty;
			}
			
			// Gray (0.5) halved gives 0.25 per channel with alpha left at 1. Dead applies the full
			// shade directly, while Dying fades toward it. The tint call only happens for the Tint
			// effect type.
			if(canDarkenOnDeath && GlobalVariables.darkenDeadEnemies) {
				Color color = Color.gray;
				color.r *= 0.5f;
				color.g *= 0.5f;
				color.b *= 0.5f;
				colorController.defaultColor = color;
                if(colorController != null && colorController.EffectType == SpineColorEffectType.Tint) {
                    colorController.Tint(color);
                }
            }
			
			// deadTime was reset to 0 when Dead began, so the corpse lasts about 2 seconds of
			// enemy-scaled time. Pooled instances go back to their pool by poolName, and others
			// are destroyed.
			if(deadTime > 2f) {
				if(isPooled) {
					PoolManager.Pools[poolName].Despawn(myTransform);
				} else {
					Destroy(gameObject);
				}
			}
		} else if(currentStatus == ActionStatus.Dying) {
			// Dying: the speed is forced back to 1 so a hit-pause or charge freeze cannot leave
			// the death animation stuck.
			if(enemyAnimation.TimeScale < 1) {
				Debug.LogWarning("Dying with timescale too low!!!!");
				enemyAnimation.TimeScale = 1f;
			}
			
			// deadTime drives both the blood pool delay and the moment of the drop roll below.
			deadTime += TimeUtils.GetDeltaTime(currentTimeScaleType);

			if(!string.IsNullOrEmpty(inspirePromptId)) {
				SingletonResource<PromptManager>.Instance.DestroyPrompt(inspirePromptId);
				inspirePromptId = string.Empty;
			}

			//disable damage zones
			for(int i = 0; i < damageZones.Length; i++) {
				// All damage zones are disabled every frame, so the dying body cannot hurt
				// anything.
				damageZones[i].enabled = false;
			}

			if(shieldBlock != null) {
				shieldBlock.isBlocking = false;
			}
			
			if(canDarkenOnDeath && GlobalVariables.darkenDeadEnemies) {
				Color color = Color.gray;
				color.r *= 0.5f;
				color.g *= 0.5f;
				color.b *= 0.5f;
				// Each frame defaultColor moves dt * 3 of the way toward the dark shade. At 60 fps
				// that is 5% per frame, an exponential fade over roughly a second.
				color = Color.Lerp(colorController.defaultColor, color, Mathf.Clamp01(TimeUtils.deltaTime * 3f));
				colorController.defaultColor = color;
                if(colorController != null && colorController.EffectType == SpineColorEffectType.Tint) {
                    colorController.Tint(color);
                }
            }
			
			// Blood pools start once deadTime passes bloodPoolGrowDelay, one per root, and only
			// when blood is enabled.
			if(bloodPoolRoots != null && bloodPoolRoots.Length > 0 && bloodPoolPrefab != null && deadTime > bloodPoolGrowDelay
				&& GlobalVariables.bloodEnabled) {
				// If the array is missing or its size does not match the roots, old pools go back
				// to the "Blood" pool and a fresh array is made. Null slots are then spawned
				// below, so each root gets one pool.
				if(bloodPools == null || bloodPools.Length != bloodPoolRoots.Length) {
					if(bloodPools != null) {
						for(int i = 0; i < bloodPools.Length; i++) {
							PoolManager.Pools["Blood"].Despawn(bloodPools[i]);
						}
					}
					bloodPools = new Transform[bloodPoolRoots.Length];
				}
				
				for(int i = 0; i < bloodPoolRoots.Length; i++) {
					if(bloodPools[i] == null) {
						// The pool is placed 0.05 toward +z from its root and laid flat by the 90°
						// x rotation. It gets a random world yaw and a 25° tilt, then grows from
						// scale 0 to 5 over 2 seconds with ease-out.
						Transform bloodPoolTransform = PoolManager.Pools["Blood"].Spawn(bloodPoolPrefab, bloodPoolRoots[i].position + Vector3.forward * 0.05f,
							Quaternion.Euler(90f, 0, 0));
						bloodPoolTransform.Rotate(0, Random.Range(0f, 359f), 0, Space.World);
						bloodPoolTransform.Rotate(25f, 0, 0, Space.World);
						bloodPoolTransform.localScale = Vector3.zero;
						bloodPools[i] = bloodPoolTransform;
						
						LeanTween.scale(bloodPools[i].gameObject, Vector3.one * 5f, 2f).setEase(LeanTweenType.easeOutQuad);
					}
				}
			}
			
			// The threshold is 0.5 + extraDeathTime + bloodPoolGrowDelay, for example 0.5 + 1 +
			// 0.5 = 2 seconds. The block runs once because it ends by switching to Dead and
			// resetting deadTime.
			if(deadTime > 0.5f + extraDeathTime + bloodPoolGrowDelay) {
				UpdateDrops();
				
				// Example: a dropChance of 0.3 drops an item on about 30% of deaths. Nothing drops
				// when the drops list is empty.
				if(Random.value <= dropChance && drops.Length > 0) {
					// dropTarget, when set, replaces the body's position as the drop origin.
					Vector3 dropPosition = myTransform.position;
					if(dropTarget != null) {
						dropPosition = dropTarget.position;
					}
					
					bool proceed = true;
					bool overDeath = true;
					Vector3 navHit = Vector3.zero;
					// A narrow (0.1) nav cast is made straight below the drop point. If it misses,
					// a wider (1.0) cast from higher up moves the drop's x and z onto the found
					// point. If both miss, no item drops.
					if(!NavUtils.Cast(dropPosition + Vector3.up * 0.25f, dropPosition - Vector3.up * 10, int.MaxValue, 0.1f, out navHit)) {
						overDeath = false;
						
						if(NavUtils.Cast(dropPosition + Vector3.up * 1.1f, dropPosition - Vector3.up * 10, int.MaxValue, 1f, out navHit)) {
							Debug.Log("!!! Moving drop spawn point to nav mesh !!!");

							dropPosition.x = navHit.x;
							dropPosition.z = navHit.z;
						} else {
							Debug.Log("!!! No nav mesh found near drop spawn point !!!");
							
							proceed = false;
						}
					}
					
					if(proceed) {
						// The result can be null, in which case nothing else happens. A spawned
						// item starts 2 units above the drop point.
						GameObject drop = SpawnChance.Instantiate(drops, dropPosition, myTransform.rotation);
						if(drop != null) {
							drop.transform.position = dropPosition + Vector3.up * 2f;
							
							Vector3 navPos = dropPosition;
							Vector3 closestPoint = Vector3.zero;
							bool pointFound = false;
							// This probes for a nav point within 1 unit, starting at dropPosition
							// and stepping down 1 unit at a time for up to 10 tries. The first hit
							// wins, and otherwise the item's own position is used.
							for(int i = 0; i < 10; i++) {
								if(NavUtils.GetNearestPosition(navPos - Vector3.up * i, 1f, int.MaxValue, out closestPoint)) {
									pointFound = true;
									break;
								}
							}
							
							// Projectile and weapon drops are told not to drop on their own start
							// and are dropped here toward the found point. The extra arguments are
							// passed only when the item has a rigidbody.
							Projectile projectile = drop.GetComponent<Projectile>();
							if(projectile != null) {
								projectile.dropOnStart = false;
								
								if(projectile.rigidbody != null) {
									projectile.Drop((pointFound ? closestPoint : drop.transform.position), 3, Quaternion.identity, false, true);
								} else {
									projectile.Drop((pointFound ? closestPoint : drop.transform.position), 3, Quaternion.identity);
								}
							}
							
							Weapon weapon = drop.GetComponent<Weapon>();
							if(weapon != null) {
								weapon.dropOnStart = false;
								
								if(weapon.rigidbody != null) {
									weapon.Drop((pointFound ? closestPoint : drop.transform.position), 3, Quaternion.identity, false, true);
								} else {
									weapon.Drop((pointFound ? closestPoint : drop.transform.position), 3, Quaternion.identity);
								}
							}
							
							// Slots attached directly to the drop bone get alpha 0, so the dropped
							// item disappears from the skeleton. Slots on child bones are not
							// changed.
							if(hideBoneOnDrop) {
								Spine.Bone dropBone = enemyAnimation.spineAnimation.skeleton.FindBone(dropBoneName);
								if(dropBone != null) {
									Spine.ExposedList<Spine.Slot> slots = enemyAnimation.spineAnimation.skeleton.Slots;
									foreach(Spine.Slot slot in slots) {
										if(slot.Bone == dropBone) {
											slot.A = 0;
										}
									}
								}
							}
						}
					}
				}

				// Removing the enemy from the HUD and the blackboard takes it out of the lists
				// iterated for targeting elsewhere in this update. Entering Dead with deadTime 0
				// starts the 2 second removal timer.
				SceneManager<EnemyHUDManager>.Instance.RemoveEnemy(this);
				AIBlackboard.Instance.RemoveEnemy(this);

				blinkRenderers = GetComponentsInChildren<Renderer>();

				currentStatus = ActionStatus.Dead;
				deadTime = 0;
			}
		} else if(currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2) {
			// Tweening and Tweening2 are the knockdown arcs, with Tweening2 used for the second
			// bounce. The darkening here only applies once the enemy is dead with no lives left.
			if(canDarkenOnDeath && GlobalVariables.darkenDeadEnemies && vitals.IsDead && vitals.Lives <= 0) {
				Color color = Color.gray;
				color.r *= 0.5f;
				color.g *= 0.5f;
				color.b *= 0.5f;
				color = Color.Lerp(colorController.defaultColor, color, Mathf.Clamp01(TimeUtils.deltaTime * 3f));
				colorController.defaultColor = color;
                if(colorController != null && colorController.EffectType == SpineColorEffectType.Tint) {
                    colorController.Tint(color);
                }
            }
			
			// The speed is forced back to 1 so a hit-pause or charge freeze cannot leave the
			// animation stuck during the arc.
			if(enemyAnimation.TimeScale < 1) {
				Debug.LogWarning("Dying with timescale too low!!!!");
				enemyAnimation.TimeScale = 1f;
			}
			
			if(navAgent != null && navAgent.enabled) {
				navAgent.enabled = false;
			}
			
			if(shieldBlock != null) {
				shieldBlock.isBlocking = false;
			}
			
			// While this impaler holds the body it stays where it is, and the rest of the frame is
			// skipped.
			if(foundImpaler != null && foundImpaler.CurrentImpaled == gameObject) {
				return;
			}

			// While tweenDelay is still positive nothing below runs, and the frame continues to
			// the camera checks at the end.
			tweenDelay -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			if(tweenDelay <= 0) {
				// tweenSpeed scales the whole arc's time, both position and gravity.
				float dt = TimeUtils.GetDeltaTime(currentTimeScaleType) * tweenSpeed;
				float factor = 1f;
				
				// Only the first arc, and only with allowGravityManipulation, gets reduced gravity
				// near the apex: factor = |vy| / threshold, clamped to [min, 1]. Falling uses 0.3
				// of the threshold, so full gravity returns sooner. Example with threshold 10 and
				// min 0.2: rising at 3 gives 0.3, falling at -3 gives 1.0, and near the apex it
				// gives 0.2.
				if(allowGravityManipulation && currentStatus == ActionStatus.Tweening) {
					if(tweenVelocity.y > 0) {
						factor = Mathf.Max(GlobalVariables.MinGravityReductionFactor,
							Mathf.Clamp01(Mathf.Abs(tweenVelocity.y / GlobalVariables.GravityReductionThreshold)));
					} else {
						factor = Mathf.Max(GlobalVariables.MinGravityReductionFactor,
							Mathf.Clamp01(Mathf.Abs(tweenVelocity.y / (GlobalVariables.GravityReductionThreshold * 0.3f))));
					}
				}
				
				// Explicit Euler step: position moves by the old velocity, then velocity gains 1.6
				// times gravity (times the factor), plus extra gravity while falling. lastTweenPos
				// keeps the position before the step.
				Vector3 dp = myTransform.position;
				lastTweenPos = dp;
				dp += tweenVelocity * dt;
				tweenVelocity += Physics.gravity * 1.6f * dt * factor;
				if(tweenVelocity.y < 0) {
					tweenVelocity.y += knockdownData.extraFallGravity * 1.6f * dt;
				}
				// terminalVelocity is a lower bound on y velocity, so it is expected to be
				// negative.
				if(tweenVelocity.y < knockdownData.terminalVelocity) {
					tweenVelocity.y = knockdownData.terminalVelocity;
				}
				
				// The cast starts the vertical step plus 1 above the new point, which is above
				// both the old and new heights, and reaches 10 below.
				float ht = Mathf.Abs(dp.y - myTransform.position.y) + 1f;
				Vector3 navPos = Vector3.zero;
				
				// A narrow cast is tried first, then a 0.6 cast. The snapped x and z are accepted
				// when the nav point lies no more than about 120° from the horizontal velocity
				// (dot >= -0.5). Otherwise the old x is kept and the nav z is used. With zero
				// horizontal velocity the dot is 0, so it snaps. A full miss cancels horizontal
				// motion.
				bool foundNav = NavUtils.Cast(dp + Vector3.up * ht, dp - Vector3.up * 10, fallGroundMask, 0.1f, out navPos);
				if(!foundNav) {
					if(NavUtils.Cast(dp + Vector3.up * ht, dp - Vector3.up * 10, fallGroundMask, 0.6f, out navPos)) {
						Vector2 vitalsVelocity = new Vector2(tweenVelocity.x, tweenVelocity.z);
						Vector2 dir = new Vector2(navPos.x - dp.x, navPos.z - dp.z);
						
						float dot = Vector2.Dot(vitalsVelocity.normalized, dir.normalized);
						if(dot >= -0.5f) {
							dp.x = navPos.x;
							dp.z = navPos.z;
						} else {
							dp.x = myTransform.position.x;
							dp.z = navPos.z;
						}

						foundNav = true;
					} else {
						dp.x = myTransform.position.x;
						dp.z = myTransform.position.z;
					}
				}
				
				myTransform.position = dp;

				// Finds the track playing the knocked-down animation by walking tracks from 0 up
				// to the first empty one.
				Spine.TrackEntry knockDownTrackEntry = null;
				if(currentStatus == ActionStatus.Tweening && knockdownData.animType == KnockdownAnimType.Segmented) {
					int index = 0;
					Spine.TrackEntry entry = enemyAnimation.spineAnimation.state.GetCurrent(index);
					while(entry != null) {
						if(entry.Animation.Name == knockedDownAnimName) {
							knockDownTrackEntry = entry;
							break;
						}

						index++;
						entry = enemyAnimation.spineAnimation.state.GetCurrent(index);
					}

					// Once past animLandTime the pose is held at land. Just past the apex (vy
					// between -0.15 and 0) it freezes. While falling it plays at (land -
					// maxHeight) / (tweenDuration / 2) so the descent fills half the arc. Example:
					// maxHeight 0.4, land 1.0, duration 1.2 gives rate 1.0.
					if(knockDownTrackEntry != null) {
						knockDownTrackEntry.TimeScaleType = currentTimeScaleType;

						if(knockDownTrackEntry != null && knockDownTrackEntry.Time >= knockdownData.animLandTime) {
							knockDownTrackEntry.Time = knockdownData.animLandTime;
							knockDownTrackEntry.TimeScale = 0f;
						} else if(tweenVelocity.y < 0f && tweenVelocity.y > -0.15f && knockDownTrackEntry != null) {
							knockDownTrackEntry.TimeScale = 0f;
						} else if(tweenVelocity.y < -0.15f && knockDownTrackEntry != null && knockDownTrackEntry.Time < knockdownData.animLandTime) {
							knockDownTrackEntry.TimeScale = (knockdownData.animLandTime - knockdownData.animMaxHeightTime) /
								(tweenDuration * 0.5f);
						}
					}
				}
				
				// Hits are only checked after 0.0666667 seconds in the air, four frames at 60 fps.
				if(isThrown && currentStatus == ActionStatus.Tweening) {
					throwAirTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
				}

				if(isThrown && currentStatus == ActionStatus.Tweening && throwAirTime >= 0.0666667f) {
					// A zone counts if it is enabled, has a source, is not this enemy or the
					// thrower, and shares this object's tag. It must also be within
					// maxAttackDistanceZ in depth, not be a Destructible, and not already be hit
					// by this throw.
					Collider[] cols = Physics.OverlapSphere(throwHitRoot.position, throwHitRadius);
					for(int i = 0; i < cols.Length; i++) {
						DamageZone otherDZ = cols[i].GetComponent<DamageZone>();
						
						float hitDist = Mathf.Abs(cols[i].transform.position.z - myTransform.position.z);
						
						if(otherDZ != null && otherDZ.source == null) {
							// Zones with a null source are logged and fail the check below.
							Debug.LogError("DamageZone source is NULL", otherDZ.gameObject);
						}
						
						if(otherDZ != null && otherDZ.enabled && otherDZ.source != null &&
							otherDZ.source.gameObject != gameObject && otherDZ.source.gameObject != thrower &&
							otherDZ.source.CompareTag(gameObject.tag) && hitDist <= maxAttackDistanceZ &&
							otherDZ.source.gameObject.GetComponent<Destructible>() == null &&
							!thrownHits.Contains(otherDZ.source.gameObject)) {
							Vitals otherVitals = otherDZ.source.GetComponent<Vitals>();
							EnemyBrain otherEnemyBrain = otherDZ.CachedEnemyBrain;
							HeroBrain otherHeroBrain = otherDZ.CachedHeroBrain;

							// The target must be damageable through Vitals.canDamage or carry
							// ThrowDamageTarget, and must not be floored or knocked down.
							if((otherVitals != null && otherVitals.canDamage || otherDZ.source.GetComponent<ThrowDamageTarget>() != null) &&
								(otherEnemyBrain == null || !otherEnemyBrain.IsFloored) &&
								(otherHeroBrain == null || (!otherHeroBrain.IsFloored && !otherHeroBrain.IsKnockedDown))){

								// thrownHits limits each source to one hit per throw. The hit
								// knocks the target down and pushes it 3.5 in the direction of the
								// body's horizontal travel, with knockup 1.5.
								thrownHits.Add(otherDZ.source.gameObject);
								thrownDamageData.baseDamage = grappleThrownDamage;
								thrownDamageData.force = Vector3.right * Mathf.Sign(tweenVelocity.x) * 3.5f;
								thrownDamageData.knockup = 1.5f;
								thrownDamageData.shake = false;
								thrownDamageData.stunTime = 1;
								thrownDamageData.baseDamage = throwDamage;
								thrownDamageData.hitStopDuration = 0.2f;
								thrownDamageData.weapon = WeaponType.Default;
								thrownDamageData.enemyType = enemyType;
								thrownDamageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

								// The damage is credited to the thrower, not to this enemy.
								otherDZ.NotifyDamage(thrower, thrownDamageData, false);

								AudioEffect.PlaySound(otherDZ.source.gameObject, AudioEffect.AudioEffectType.ThrowHit);

								// isFriendly is taken from the target before otherHeroBrain is
								// reused for the thrower. The thrower gains rage equal to
								// throwDamage * rageAttackFactor and a combo step.
								bool isFriendly = otherHeroBrain != null;
								
								otherHeroBrain = thrower.GetComponent<HeroBrain>();
								if(otherHeroBrain != null) {
									otherHeroBrain.Vitals.Rage += throwDamage * otherHeroBrain.rageAttackFactor;
									otherHeroBrain.NotifyThrowHit(myTransform, otherDZ.source, cols[i].ClosestPointOnBounds(throwHitRoot.position));
									otherHeroBrain.IncrementComboCount();
								}
								
								// The thrown body gets at least 0.2 seconds of hit-pause, except
								// for a hit on a hero while friendly fire is Off.
								if(!isFriendly || GlobalVariables.friendlyFire != FriendlyFireOption.Off) {
									pauseTime = Mathf.Max(pauseTime, 0.2f);
								}
							}
						}
					}
				}
				
				// Passing the impale point impales the body with the offset rotated to the
				// animated object and costs a life. Once impaled, the frame ends.
				if(foundImpaler != null && currentStatus == ActionStatus.Tweening) {
					if(foundImpaler.HitImpalePoint(throwHitRoot.position, throwHitRadius)) {
						foundImpaler.Impale(gameObject, animatedObject.rotation * impaledOffset);
						vitals.Lives--;
					}
					
					if(foundImpaler.CurrentImpaled == gameObject) {
						return;
					}
				}
				
				// With no ground at the new spot, a short cast reaching 0.5 below the current
				// position is tried.
				if(!foundNav) {
					foundNav = NavUtils.Cast(myTransform.position + Vector3.up * ht, myTransform.position - Vector3.up * 0.5f, int.MaxValue, 0.25f, out navPos);
				}
				
				// A forced fall lands at forcedTweenPosition.y directly below the current x and z,
				// regardless of the nav mesh.
				if(knockdownFallType == KnockdownFallType.Forced) {
					navPos = myTransform.position;
					navPos.y = forcedTweenPosition.y;
					foundNav = true;
				}
				
				// Landing only happens while descending, with ground at or above the body.
				if(tweenVelocity.y < 0f && foundNav) {
					if(navPos.y >= myTransform.position.y) {
						myTransform.position = navPos;

						// The animation jumps to 0.033 seconds before land time and plays on at
						// animLandSpeed.
						if(knockdownData.animType == KnockdownAnimType.Segmented && knockDownTrackEntry != null) {
							knockDownTrackEntry.Time = knockdownData.animLandTime - 0.033f;
							knockDownTrackEntry.TimeScale = knockdownData.animLandSpeed;
						}
						
						// A landing that is not a knockdown just returns to Navigating.
						if(knockedDown) {							
							effectTarget.rotation = animatedObject.rotation;
							effectTarget.position = animatedObject.position - Vector3.forward * 0.1f;

							CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Land,
								ActionEffectData.TriggerTime.Start, effectTarget, new Vector3(), new Vector3());

							MasterAudio.PlaySound3DAtTransformAndForget("Ground_Fall", myTransform);

							// Thrown landings always shake the camera and HUD. Other knockdowns
							// shake only on the first arc, from above 1.5 height, and when a shake
							// power and duration are configured.
							if(isThrown) {
								ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * 0.5f,
									12f, 0.5f, 0f, ShakeEffect.ShakeTarget.Position);
								
								ShakeEffect.Shake(HUDController.Instance.shakeTarget, Vector3.up * 5f,
									12f, 0.5f, 0f, ShakeEffect.ShakeTarget.Position);
							} else if(groundHitCameraShakePower > 0f && groundHitCameraShakeDuration > 0f &&
								tweenHeight > 1.5f &&
								currentStatus == ActionStatus.Tweening) {

								// A random angle of 0–180° around z sends the shake in a random
								// direction in the upper x–y half-plane. The HUD gets 10 times the
								// power.
								Vector3 shakePower = Quaternion.Euler(0f, 0f, Random.Range(0f, 180f)) * Vector3.right * groundHitCameraShakePower;

								ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, 
									shakePower, groundHitCameraShakeSpeed, groundHitCameraShakeDuration,
									0f, ShakeEffect.ShakeTarget.Position);
								
								ShakeEffect.Shake(HUDController.Instance.shakeTarget, 
									shakePower * 10f, groundHitCameraShakeSpeed, groundHitCameraShakeDuration,
									0f, ShakeEffect.ShakeTarget.Position);
							}
							
							// Throw damage is applied once to the landing body itself, because
							// throwDamage is zeroed afterward. Health reaching death spends a
							// life, and if lives remain, health and rage are refilled.
							if(throwDamage > 0f && currentStatus == ActionStatus.Tweening) {
								HeroBrain thrownOtherHeroBrain = thrower.GetComponent<HeroBrain>();
								if(vitals != null) {
									vitals.Health -= throwDamage;
									
									if(thrownOtherHeroBrain != null) {
										thrownOtherHeroBrain.Vitals.Rage += throwDamage * thrownOtherHeroBrain.rageAttackFactor;
										thrownOtherHeroBrain.IncrementComboCount();
									}
									
									if(vitals.IsDead) {
										vitals.Lives--;
										
										if(vitals.Lives > 0) {
											vitals.Health = vitals.maxHealth;
											vitals.Rage = 0;
										}
									}
								}
								
								colorController.Flash(damageFlashColor, 0.1f);
								
								throwDamage = 0f;
								
								// OnKilled fires when this landing killed the enemy.
								if(vitals.IsDead) {
									if(OnKilled != null) {
										OnKilled(this);
									}
									
									if(thrownOtherHeroBrain == null) {
										thrownOtherHeroBrain = lastPlayerToHit == null ? null : lastPlayerToHit.GetComponent<HeroBrain>();
									}
								}
							}
							
							bool doubleBounced = false;
							// A fully dead enemy landing from a first arc of height 0.25 or more
							// is relaunched into Tweening2. Speed sqrt(3 * 1.6g) peaks at v² / (2
							// * 1.6g) = 1.5 units, and the duration is 2v / 1.6g. With g = 9.81
							// that is v ≈ 6.86 and about 0.87 seconds, with horizontal speed kept.
							if(currentStatus == ActionStatus.Tweening && canDoubleBounce && tweenHeight >= 0.25f) {
								if(vitals == null || vitals.IsDead && vitals.Lives <= 0) {
									float hVelocity = tweenVelocity.x;
									tweenVelocity = Vector3.up * Mathf.Sqrt(-3f * Physics.gravity.y * 1.6f);
									tweenDuration = Mathf.Abs((2 * tweenVelocity.y) / (Physics.gravity.y * 1.6f));
									tweenVelocity.x = hVelocity;
									
									tweenSpeed = 1f;
									currentStatus = ActionStatus.Tweening2;
									doubleBounced = true;
								}
							}
							
							// This ends the arc and clears the knockdown and throw state.
							// floorTime starts between -0.5 and 0, adding up to half a second on
							// the floor. instantFloorTime starts it at floorDuration - 0.4, so the
							// enemy rises after 0.4 seconds.
							if(!doubleBounced) {
								if(currentStatus == ActionStatus.Tweening) {
									ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.3f, 15f, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);
								}
								
								knockedDown = false;
								isThrown = false;
								thrower = null;
								floorTime = instantFloorTime ? floorDuration - 0.4f : Random.Range(-0.5f, 0f);
								throwAirTime = 0f;
								
								// With no lives left the enemy goes to Dying with its animation
								// disabled. Otherwise it goes to Floored, and groundStartTime
								// records real time.
								if(vitals == null || vitals.IsDead && vitals.Lives <= 0) {
									currentStatus = ActionStatus.Dying;
									enemyAnimation.enabled = false;
								} else {
									if(navAgent != null) {
										navAgent.enabled = true;
									}
									
									currentStatus = ActionStatus.Floored;
									groundStartTime = Time.realtimeSinceStartup;
									
									fatigueTime = 0f;
									
									// At or below 55% health the fatigue chance lerps from 0.2 at
									// zero health to 0 at 55%, so 27.5% health gives 0.1. An
									// override of 0 or more replaces the chance, and a positive
									// one also allows a roll above 55%. The override is spent on
									// that roll.
									float ratio = vitals.Health / vitals.maxHealth;
									if(!blockFatigue && canFatigue) {
										if(fatigueChanceOverride > 0f || (ratio >= 0f && ratio <= 0.55f)) {
											float fatigueRatio = Mathf.Clamp01(ratio / 0.55f);
											float chance = Mathf.Lerp(0.2f, 0f, fatigueRatio);
											
											if(fatigueChanceOverride >= 0f) {
												chance = fatigueChanceOverride;
											}
											
											fatigueChanceOverride = -1f;
											
											if(Random.value < chance) {
												fatigueTime = 6f;
											}
										}
									}
									
									// blockFatigue only blocks fatigue for the one landing that
									// reads it.
									blockFatigue = false;
									
									if(GlobalVariables.alwaysFatigue) {
										fatigueTime = 6f;
									}
									
									
									// The first visible fatigue shows the executions tutorial note
									// once, recorded as a flag in profile 0.
									if(fatigueTime > 0 && CameraSystem.Instance.InsideCameraBounds(myTransform, 1f) &&
										!Singleton<UserProfilesManager>.Instance.GetProfile(0).GetBool("tutorial_executions", false)) {
										string tutorialKey = "tutorial_executions";
										if(LevelController.Instance != null) {
											LevelController.Instance.ShowNote(NoteManager.Instance.GetNote(tutorialKey));
											Singleton<UserProfilesManager>.Instance.GetProfile(0).SetBool("tutorial_executions", true);
										}
									}
								}
							}
						} else {
							currentStatus = ActionStatus.Navigating;
						}
					}
				}
				
				// The frame ends after every arc step, so the camera clamp at the end never moves
				// a tweening body.
				return;
			}
		} else if(currentStatus == ActionStatus.Floored) {
			// Floored: while fatigued and alive the enemy stays down, and floorTime is pinned to
			// floorDuration. Once fatigue runs out, the timer check below stands the enemy up on
			// the next frame.
			moveSpeed = 0f;
			
			if(shieldBlock != null) {
				shieldBlock.isBlocking = false;
			}
			
			fatigueTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			if(fatigueTime > 0 && !vitals.IsDead) {
				// Fatigue is cancelled as soon as the enemy leaves the camera's full bounds.
				if(!CameraSystem.Instance.InsideFullCameraBounds(myTransform, 1f)) {
					Debug.Log("Outside the camera's full bounds so we are aborting the fatigue");
					fatigueTime = 0;
					return;
				}
				
				// The fatigue effect is activated once, with its particles turned on.
				if(fatigueObject != null && !fatigueObject.activeSelf) {
					fatigueObject.SetActive(true);
					ParticleUtils.SetParticlesActive(fatigueObject, true, 2f);
				}
				
				//refresh kneeling duration
				floorTime = floorDuration;
				return;
			}
			
			// Example: starting at -0.3 with floorDuration 1.5 gives 1.8 seconds on the floor.
			// Death also ends the floor time.
			floorTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			if(floorTime >= floorDuration || vitals.IsDead) {
				Vector3 navPos = Vector3.zero;
				
				// y is snapped to the nearest nav floor found from 0.55 above, keeping x and z.
				bool foundNavPoint = GetClosestNavMeshFloor(out navPos, myTransform.position + Vector3.up * 0.55f, 100, 0.1f);
				
				if(foundNavPoint) {
					Vector3 navFix = myTransform.position;
					navFix.y = navPos.y;
					myTransform.position = navFix;
				}
				
				if(fatigueObject != null && fatigueObject.activeSelf) {
					fatigueObject.SetActive(false);
				}
				instantFloorTime = false;

				// With no lives left the enemy goes to Dying. Otherwise the animated child's
				// height is reset and the enemy either stands straight up with 0.2 seconds of
				// knockdown immunity or plays the kneel animation and enters Kneeling.
				if(vitals == null || vitals.IsDead && vitals.Lives <= 0) {
					currentStatus = ActionStatus.Dying;
					enemyAnimation.enabled = false;
				} else {
					Vector3 floorFix = animatedObject.localPosition;
					floorFix.y = 0;
					animatedObject.localPosition = floorFix;
					
					if(shadowController != null) {
						shadowController.useOffsetTransform = false;
					}
					
					if(string.IsNullOrEmpty(kneelAnimName)) {
						enemyAnimation.enabled = true;
						enemyAnimation.ForceLooped();
						currentStatus = ActionStatus.Navigating;
						stunTime = 0;

						standupKnockdownImmuneTime = 0.2f;
						NotifyKnockdownRecover();
					} else {
						enemyAnimation.enabled = true;
						enemyAnimation.PlayOnce(kneelAnimName, 0f, 1f, 0f, 0f);
						currentStatus = ActionStatus.Kneeling;

						NotifyStartKnockdownRecover();

						// Only one utterance coroutine runs at a time. Any earlier one is stopped
						// first, and the recovery line plays after 0.25 seconds only when the
						// enemy is on camera.
						if(utteranceCoroutine != null) {
							StopCoroutine(utteranceCoroutine);
						}
						if(CameraSystem.Instance.InsideCameraBounds(myTransform, 1f)) {
							utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Recovering, string.Empty, 0.25f));
						}
					}
				}
			}
		} else if(currentStatus == ActionStatus.Executing) {
			// Executing: once dead, the enemy either goes to Dying or recovers the same way as
			// from the floor. While alive it stays here as long as any player is Finishing it, and
			// otherwise returns to Floored with its floor timer resuming.
			if(vitals == null || vitals.IsDead) {
				if(vitals.Lives <= 0) {
					currentStatus = ActionStatus.Dying;
					enemyAnimation.enabled = false;
				} else {
					Vector3 floorFix = animatedObject.localPosition;
					floorFix.y = 0;
					animatedObject.localPosition = floorFix;
					
					if(shadowController != null) {
						shadowController.useOffsetTransform = false;
					}
					
					if(string.IsNullOrEmpty(kneelAnimName)) {
						enemyAnimation.enabled = true;
						enemyAnimation.ForceLooped();
						currentStatus = ActionStatus.Navigating;
						stunTime = 0;

						NotifyKnockdownRecover();
					} else {
						enemyAnimation.enabled = true;
						enemyAnimation.PlayOnce(kneelAnimName, 0f, 1f, 0f, 0f);
						currentStatus = ActionStatus.Kneeling;

						NotifyStartKnockdownRecover();
					}
				}
			} else {
				bool stillExecuting = false;
				
				for(int i = 0; i < AIBlackboard.Instance.Players.Count; i++) {
					HeroBrain otherHeroBrain = AIBlackboard.Instance.Players[i].GetComponent<HeroBrain>();
					if(otherHeroBrain.CurrentState == HeroBrain.ControlState.Finishing && otherHeroBrain.FinishingTarget == this) {
						stillExecuting = true;
						break;
					}
				}
				
				if(!stillExecuting) {
					currentStatus = ActionStatus.Floored;
				}
			}
		} else if(currentStatus == ActionStatus.Kneeling) {
			// Kneeling lasts until the kneel animation stops. The destination is reset to the
			// current position so no old move target is resumed, and damage and 0.2 seconds of
			// knockdown immunity are restored.
			enemyAnimation.enabled = true;
			enemyAnimation.spineAnimation.state.TimeScale = 1f;
			
			if(!enemyAnimation.IsPlaying(kneelAnimName)) {
				destination = myTransform.position;
				enemyAnimation.ForceLooped();
				currentStatus = ActionStatus.Navigating;
				stunTime = 0;
				
				vitals.canDamage = true;

				standupKnockdownImmuneTime = 0.2f;
				NotifyKnockdownRecover();
			} else {
				if(shieldBlock != null) {
					shieldBlock.isBlocking = false;
				}
			}
		} else if(currentStatus == ActionStatus.Grappling) {
			// Grappling: movement, the nav agent and any lunge are shut off every frame.
			moveEnabled = false;
			
			if(navAgent != null && navAgent.enabled) {
				navAgent.enabled = false;
			}
			
			lungeTime = 0;
		} else if(currentStatus == ActionStatus.GrapplingGround) {
			// The fatigue effect is hidden if the enemy dies while grappled on the ground.
			if(vitals.IsDead && fatigueObject != null && fatigueObject.activeSelf) {
				fatigueObject.SetActive(false);
			}
		} else if(currentStatus == ActionStatus.Falling) {
			// Falling: a cast runs from two steps back along the velocity to two steps ahead to
			// look for nav ground.
			if(navAgent != null && navAgent.enabled) {
				navAgent.enabled = false;
			}
			
			float dt = TimeUtils.GetDeltaTime(currentTimeScaleType);
			Vector3 fallPos = myTransform.position - fallingVelocity * dt * 2f;
			
			Vector3 navPos = Vector3.zero;
			bool navCast = NavUtils.Cast(fallPos, myTransform.position + fallingVelocity * dt * 2f, int.MaxValue, 0.25f, out navPos);
			
			bool stopFalling = false;
			
			// With a fall target, the enemy lands on it once its y drops below the target's y.
			if(fallTargetValid) {
				if(myTransform.position.y < fallTargetDest.y) {
					stopFalling = true;
					navPos = fallTargetDest;
				}
			}
			
			// Without one, it lands when the current position is below the nav point while the
			// point two steps back was at or above it, meaning it passed through the ground this
			// frame.
			if(!fallTargetValid && navCast) {
				if(myTransform.position.y < navPos.y && fallPos.y >= navPos.y) {
					stopFalling = true;
				}
			}
			
			if(stopFalling) {
				myTransform.position = navPos;
				
				navAgent.enabled = true;
				
				// If a knocked animation is playing, the enemy lands into Floored. Otherwise a
				// fast enough fall (velocity at or below the threshold) plays the land animation
				// and stuns and move-locks for its clip length, and the enemy then returns to
				// Navigating.
				if(enemyAnimation.IsPlaying(knockedDownAnimName) || enemyAnimation.IsPlaying(knockedUpAnimName)) {
					currentStatus = ActionStatus.Floored;
					
					groundStartTime = Time.realtimeSinceStartup;
					floorTime = 0;
				} else {
					if(fallingVelocity.y <= landAnimVelocityThreshold && !string.IsNullOrEmpty(landAnimName)) {
						enemyAnimation.enabled = true;
						enemyAnimation.PlayOnce(landAnimName, 0f, 1f, 0f, 0f);						
					
						if(landClipLength > 0f) {
							Stun(landClipLength);
							moveLockTime = landClipLength;
						}
					}

					CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Land,
						ActionEffectData.TriggerTime.Start, animatedObject, new Vector3(), new Vector3());
					
					fallTargetValid = false;
					fallingVelocity = Vector3.zero;
					currentStatus = ActionStatus.Navigating;
				}
				
				return;
			} else {
				// Plain gravity, without the 1.6 used for arcs. Velocity is updated before
				// position and clamped at the knockdown terminal velocity.
				fallingVelocity.y += Physics.gravity.y * dt;
				myTransform.position += fallingVelocity * dt;
				
				if(fallingVelocity.y < knockdownData.terminalVelocity) {
					fallingVelocity.y = knockdownData.terminalVelocity;
				}
			}
		} else if(currentStatus == ActionStatus.Sliding) {
			// Sliding ends when slideTime runs out, which also clears any lunge.
			float dt = TimeUtils.GetDeltaTime(currentTimeScaleType);
			slideTime -= dt;
			if(slideTime <= 0f) {
				enemyAnimation.enabled = true;
				lungeTime = 0f;
				lungeVelocity = 0f;
				currentStatus = ActionStatus.Navigating;
			}	
		} else {
			// Leaping uses the same step as the knockdown arc with leapData values. Here a wide
			// cast in the wrong direction, or a full miss, keeps both the old x and z.
			if(currentStatus == ActionStatus.Leaping) {
				//LEAPING NOW
				if(enemyAnimation.TimeScale < 1) {
					Debug.LogWarning("Leaping with timescale too low!!!!");
					enemyAnimation.TimeScale = 1f;
				}
				
				if(navAgent != null && navAgent.enabled) {
					navAgent.enabled = false;
				}
				
				if(shieldBlock != null) {
					shieldBlock.isBlocking = false;
				}
				
				float dt = TimeUtils.GetDeltaTime(currentTimeScaleType);
				
				Vector3 dp = myTransform.position;
				dp += fallingVelocity * dt;
				fallingVelocity += Physics.gravity * 1.6f * dt;
				
				if(fallingVelocity.y < 0) {
					fallingVelocity.y += leapData.extraFallGravity * 1.6f * dt;
				}
				if(fallingVelocity.y < leapData.terminalVelocity) {
					fallingVelocity.y = leapData.terminalVelocity;
				}
				
				float ht = Mathf.Abs(dp.y - myTransform.position.y) + 0.5f;
				Vector3 navPos = Vector3.zero;
				
				bool foundNav = NavUtils.Cast(dp + Vector3.up * ht, dp - Vector3.up * 10, fallGroundMask, 0.1f, out navPos);
				if(!foundNav) {
					if(NavUtils.Cast(dp + Vector3.up * ht, dp - Vector3.up * 10, fallGroundMask, 0.3f, out navPos)) {
						Vector2 vitalsVelocity = new Vector2(fallingVelocity.x, fallingVelocity.z);
						Vector2 dir = new Vector2(navPos.x - dp.x, navPos.z - dp.z);
						
						float dot = Vector2.Dot(vitalsVelocity.normalized, dir.normalized);
						if(dot >= -0.5f) {
							dp.x = navPos.x;
							dp.z = navPos.z;
						} else {
							dp.x = myTransform.position.x;
							dp.z = myTransform.position.z;
						}
					} else {
						dp.x = myTransform.position.x;
						dp.z = myTransform.position.z;
					}
				}
				
				myTransform.position = dp;
				
				Spine.TrackEntry leapAnimTrackEntry = null;

				// Finds the leap animation's track by walking tracks from 0 up to the first empty
				// one.
				int index = 0;
				Spine.TrackEntry entry = enemyAnimation.spineAnimation.state.GetCurrent(index);
				while(entry != null) {
					if(entry.Animation.Name == leapAnimName) {
						leapAnimTrackEntry = entry;
						break;
					}
					
					index++;
					entry = enemyAnimation.spineAnimation.state.GetCurrent(index);
				}
				
				// Past land the pose is held. Near the apex it freezes at animMaxHeightTime. When
				// falling before that time it jumps to the apex. When falling before land it plays
				// at (land - maxHeight) / (tweenDuration / 2). While rising it plays at (maxHeight
				// - start) / (tweenDuration / 2).
				if(leapAnimTrackEntry != null) {
					leapAnimTrackEntry.TimeScaleType = currentTimeScaleType;

					if(leapAnimTrackEntry != null && leapAnimTrackEntry.Time >= leapData.animLandTime) {
						leapAnimTrackEntry.Time = leapData.animLandTime;
						leapAnimTrackEntry.TimeScale = 0f;
					} else if(fallingVelocity.y < 0f && fallingVelocity.y > -0.15f &&
					   leapAnimTrackEntry != null && leapAnimTrackEntry.Time >= leapData.animMaxHeightTime) {
						leapAnimTrackEntry.Time = leapData.animMaxHeightTime;
						leapAnimTrackEntry.TimeScale = 0f;
					} else if(fallingVelocity.y < -0.15f && leapAnimTrackEntry != null &&
					   leapAnimTrackEntry.Time < leapData.animMaxHeightTime) {
						leapAnimTrackEntry.Time = leapData.animMaxHeightTime;
					}else if(fallingVelocity.y < -0.15f && leapAnimTrackEntry != null &&
					   leapAnimTrackEntry.Time < leapData.animLandTime) {
						leapAnimTrackEntry.TimeScale = (leapData.animLandTime - leapData.animMaxHeightTime) /
							(tweenDuration * 0.5f);
					} else if(fallingVelocity.y > 0f) {
						leapAnimTrackEntry.TimeScale = (leapData.animMaxHeightTime - leapData.animStartTime) /
							(tweenDuration * 0.5f);
					}
				}

				// Landing is checked only from the current position down 0.5, and the enemy lands
				// while descending onto ground at or above it.
				foundNav = NavUtils.Cast(myTransform.position + Vector3.up * ht, myTransform.position - Vector3.up * 0.5f, int.MaxValue, 0.25f, out navPos);
				if(fallingVelocity.y < 0f && foundNav) {
					if(navPos.y >= myTransform.position.y) {
						myTransform.position = navPos;
						
						// The stun lasts for the rest of the animation after land time, for
						// example 1.4 - 1.0 = 0.4 seconds, and defaults to 0.25 without a track.
						float landDelay = 0.25f;
						
						if(leapAnimTrackEntry != null) {
							leapAnimTrackEntry.Time = leapData.animLandTime - 0.033f;
							leapAnimTrackEntry.TimeScale = leapData.animLandSpeed;
							landDelay = leapAnimTrackEntry.Animation.Duration - leapData.animLandTime;
						}
						
						effectTarget.rotation = animatedObject.rotation;
						effectTarget.position = animatedObject.position - Vector3.forward * 0.1f;
						
						CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Land,
							ActionEffectData.TriggerTime.Start, effectTarget, new Vector3(), new Vector3());
							
						MasterAudio.PlaySound3DAtTransformAndForget("Ground_Fall", myTransform);
						
						ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f,
							12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
						
						enemyAnimation.enabled = true;
						if(navAgent != null) {
							navAgent.enabled = true;
						}
						
						Stun(landDelay);
						currentStatus = ActionStatus.Navigating;
					}
				}
			} else  {
				//NAVIGATING OR ATTACKING

				if(vitals == null || (vitals.Lives <= 0 && vitals.IsDead)) {
					// Navigating or attacking: an enemy that is dead with no lives left goes to
					// Dying here.
					currentStatus = ActionStatus.Dying;
					return;
				}

				float dt = TimeUtils.GetDeltaTime(currentTimeScaleType);
				// Attack, damage and reaction timers count up, while stun, turn, target and
				// other-enemy timers count down. A stunned enemy only ages its timers this frame.
				attackTime += dt;
				damageTime += dt;
				attackReactionTime += dt;
				stunTime -= dt;

				turnReactionTime -= dt;
				targetTime -= dt;
				otherEnemyTime -= dt;
				
				if(stunTime > 0) {
					return;
				}
				
				// A rally target is resolved once to a nav point, first the nearest within 0.5 and
				// then a downward cast, and force-moved to. It is cleared whether it was found or
				// not.
				if(canMove && rallyTarget != null && !forceMove) {
					Vector3 rallyPos = Vector3.zero;

					bool foundRally = NavUtils.GetNearestPosition(rallyTarget.position, 0.5f, int.MaxValue, out rallyPos);
					if(!foundRally) {
						foundRally = NavUtils.Cast(rallyTarget.position + Vector3.up * 1f,
							rallyTarget.position - Vector3.up * 5f, int.MaxValue, 0.25f, out rallyPos);
					}

					if(foundRally) {
						Debug.Log("Moving to rally position \"" + rallyTarget.name + "\"");

						ForceMove(rallyPos, false);
					} else {
						Debug.LogError("Invalid rally position \"" + rallyTarget.name + "\"");
					}

					rallyTarget = null;
				}
				
				// The index only advances when the action is kept, because RemoveAt shifts the
				// next action into slot i.
				for(int i = 0; i < currentActions.Count; ) {
					if(currentActions[i].IsComplete()) {
						currentActions.RemoveAt(i);
					} else {
						currentActions[i].Tick(TimeUtils.GetDeltaTime(currentTimeScaleType));
						i++;
					}
				}

				// An attack with stopMovement blocks targeting and movement while its animation
				// plays.
				if(currentAttackData != null && currentAttackData.stopMovement && enemyAnimation.IsPlaying(currentAttackData.animName)) {
					return;
				}
				
				// The target is dropped when the retarget timer expires or the target dies.
				// Objects tagged "Enemy" pick a new target whenever they have none, and others
				// only on expiry.
				Vitals targetVitals = CachedTargetVitals;
				if(targetTime <= 0f || (targetVitals != null && targetVitals.IsDead)) {
					target = null;
				}

				if(targetTime <= 0f || gameObject.CompareTag("Enemy")) {
					if(target == null) {
						SelectTarget(targetingType);
					}
				}

				if(targetTime <= 0) {
					targetTime = targetReslectTime;
				}

				// Only objects tagged "Enemy" track one other attacking enemy. It is dropped once
				// it stops attacking or dies, and a new one is searched for every
				// otherEnemyCheckTime.
				if(gameObject.CompareTag("Enemy")) {
					if(otherAttackingEnemy != null) {
						Vitals otherEnemyVitals = otherAttackingEnemy.Vitals;
						
						if(otherEnemyVitals == null || otherEnemyVitals.IsDead || !otherAttackingEnemy.IsAttacking) {
							otherAttackingEnemy = null;
						}
					}
					
					if(otherAttackingEnemy == null && otherEnemyTime <= 0f) {
						for(int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
							EnemyBrain otherEnemyBrain = AIBlackboard.Instance.Enemies[i];
							if(otherEnemyBrain != null && otherEnemyBrain != this && otherEnemyBrain.IsAttacking) {
								otherAttackingEnemy = otherEnemyBrain;
								break;
							}
						}
						
						otherEnemyTime = otherEnemyCheckTime;
					}
				}

				if(!forceMove && canMove && canSelectActions) {
					SelectActions();
				}
				
				//STATE MACHINE NOW
				
				//PERFORM ACTIONS, SELECT STATE
				moveSpeed = 0;
				// The move lock counts down every frame in this branch, even while the enemy is
				// not moving.
				moveLockTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
				
				if(navWaypoints.Count > 0 && moveEnabled && canMove && lungeTime <= 0f && moveLockTime <= 0f) {
					Vector3 waypoint = navWaypoints[0];
					float distance = Vector3.Distance(myTransform.position, waypoint);
					
					// Waypoints within destinationFudgeDistance are dropped. If all of them are,
					// waypoint keeps the last one removed and the step below still targets it.
					while(distance < destinationFudgeDistance && navWaypoints.Count > 0) {
						navWaypoints.RemoveAt(0);
						if(navWaypoints.Count > 0) {
							waypoint = navWaypoints[0];
							distance = Vector3.Distance(myTransform.position, waypoint);
						}
					}
					
					if(forceMove && forceMoveRun) {
						isRunning = true;
					}
					
					// Example: walkSpeed 2, boost 1 and inspired gives 2.5 units per second.
					float travelDist = speedBoost * (isRunning ? runSpeed : walkSpeed) * (inspiredTime > 0f ? 1.25f : 1f);
					
					// If this frame's step would overshoot, the enemy snaps to the waypoint.
					// Otherwise it moves along the normalized direction to the waypoint plus the
					// nudge, so the nudge bends the direction but not the speed.
					if(travelDist * TimeUtils.GetDeltaTime(currentTimeScaleType) > distance) {
						if(navAgent != null && navAgent.enabled) {
							navAgent.Warp(waypoint);
						} else {
							myTransform.position = waypoint;
						}
					} else {
						Vector3 toDestination = (waypoint - myTransform.position) + nudgeVec;
						Vector3 dir = toDestination.normalized;
						Vector3 destination = dir * travelDist * dt;
						
						Vector3 movePos = myTransform.position;
						
						if(navAgent != null && navAgent.enabled) {
							navAgent.Warp(movePos + destination);
						} else {
							myTransform.Translate(destination);
						}
						
						// Velocity is measured from the actual displacement, which includes any
						// change made by the agent's warp.
						moveVelocity = dt < 0f ? Vector3.zero : (myTransform.position - movePos) / dt;
						moveSpeed = dt <= 0f ? 0f : moveVelocity.magnitude;
					}
					
					// A force move ends at the final waypoint and can optionally switch off
					// further movement.
					if(Vector3.Distance(myTransform.position, waypoint) <= destinationFudgeDistance && navWaypoints.Count == 0 && forceMove) {
						if(disableMoveAfterForceMove) {
							canMove = false;
						}
						
						forceMove = false;
					}
				}
			}
		}
		
		// bounds.x and bounds.y are the left and right edges of the camera view.
		Vector2 bounds = CameraSystem.Instance.GetCameraBounds(1f);

		// x is clamped to the camera follow range widened by half the view width on each side.
		// Example: view 0–20 and follow range 5–50 clamps to -5..60. Grappling and enemies with no
		// lives are not clamped.
		if(restrictToCamera && vitals.Lives > 0 &&
			currentStatus != ActionStatus.Grappling && currentStatus != ActionStatus.GrapplingGround) {
			float dist = (bounds.y - bounds.x);
			float camLeft = CameraSystem.Instance.CameraFollows[0].minX - dist * 0.5f;
			float camRight = CameraSystem.Instance.CameraFollows[0].maxX + dist * 0.5f;
			
			Vector3 pos = myTransform.position;
			bool fixPos = false;
			if(pos.x < camLeft) {
				pos.x = camLeft;
				fixPos = true;
			} else if(pos.x  > camRight) {
				pos.x = camRight;
				fixPos = true;
			}
			
			if(fixPos) {
				myTransform.position = pos;
			}
		}
		
		// The clamp is only turned on once the enemy has been inside the view.
		if(!restrictToCamera && restrictToCameraAfterInBounds) {
			Vector3 pos = myTransform.position;
			if(pos.x >= bounds.x && pos.x <= bounds.y) {
				//only set restrictToCamera if we are actually in range
				restrictToCamera = true;
			}
		}
		
		// The first time a navigating, living enemy is seen after 10 seconds of level time,
		// players are notified and an encounter line plays after 1 second. wasOnScreen keeps this
		// to once.
		if(!wasOnScreen && !vitals.IsDead && currentStatus == ActionStatus.Navigating && LevelController.Instance.LevelTime > 10f) {
			Vector3 pos = myTransform.position;
			if(pos.x >= bounds.x && pos.x <= bounds.y) {
				wasOnScreen = true;

				for(int i = 0; i < LevelController.Instance.PlayerCount; i++) {
					if(LevelController.Instance.players[i] != null) {
						LevelController.Instance.players[i].OnEnemyVisible(this);
					}
				}

				if(utteranceCoroutine != null) {
					StopCoroutine(utteranceCoroutine);
				}
				utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.StartEncounter, string.Empty, 1f));
			}
		}
		
		// The state label is shown only in developer mode, and its rotation is reset there each
		// frame.
		if(stateLabelParent != null) {
			if(stateLabelParent.activeSelf && !GlobalVariables.developerMode) {
				stateLabelParent.SetActive(false);
			} else if(!stateLabelParent.activeSelf && GlobalVariables.developerMode) {
				stateLabelParent.SetActive(true);
			}
			
			if(GlobalVariables.developerMode) {
				stateLabelParent.transform.rotation = Quaternion.identity;
			}
		}
	}

}
