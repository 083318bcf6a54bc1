/*
 * Holds the climate as a point, with x as humidity and y as temperature, moving toward a region's
 * target with each axis clamped to a region range. Three radii mark rings around the target.
 * ReachOuter and ReachMiddle set flags and pay currency, and ReachInner marks the climate
 * restored, after which CurrentClimate returns the target. A weather cycle timer wraps after five
 * minutes of accumulated time.
 */
using Controller;
using Model.Commands;
using UnityEngine;

namespace Model.State
{
    [System.Serializable]
    public class OldClimateState
    {
        [SerializeField] private Vector2 currentClimate;
        [SerializeField] private Vector2 targetClimate;

        [SerializeField] private float outerCircleRadius;
        [SerializeField] private float middleCircleRadius;
        [SerializeField] private float innerCircleRadius;

        [SerializeField] private bool hasOuterPaidOut;
        [SerializeField] private bool hasMiddlePaidOut;
        [SerializeField] private bool isClimateRestored;

        [SerializeField] private Vector2 humidityClampRange;
        [SerializeField] private Vector2 temperatureClampRange;

        [SerializeField] private float weatherCycleTimer;
        
        /// <summary>
        /// Not serialized; the field initializer sets it to 300, including after the parameterless
        /// constructor.
        /// </summary>
        private float _totalCycleTime = 300f; //5 Mins

        // These are all of these to generate colors using https://www.uihere.com/free-cliparts/293325
        private const float SquareDistFromCircumference = 0.1464f; // Bec on radial 0.7 max we should have 0.05, 0.1, 0.2 less

        /// <summary>
        /// Once restored, the stored current value is ignored and the target is reported.
        /// </summary>
        public Vector2 CurrentClimate => isClimateRestored ? targetClimate : currentClimate;
        public Vector2 TargetClimate => targetClimate;
        public float OuterCircleRadius => outerCircleRadius;
        public float MiddleCircleRadius => middleCircleRadius;
        public float InnerCircleRadius => innerCircleRadius;
        public bool HasOuterPaidOut => hasOuterPaidOut;
        public bool HasMiddlePaidOut => hasMiddlePaidOut;
        public bool IsClimateRestored => isClimateRestored;
        public float WeatherCycleTimer => weatherCycleTimer;

        public float TotalCycleTime => _totalCycleTime;


        // empty for serialization
        public OldClimateState() { }

        public OldClimateState(Region region)
        {
            outerCircleRadius = 0.7f; //0.7 is our max radius
            middleCircleRadius = 0.4f;//.7*.7=.49 that's close to .4
            innerCircleRadius = .1f;
            
            //defaults
            humidityClampRange = new Vector2(0, 1);
            temperatureClampRange = new Vector2(0, 1);
            
            // Regions not listed keep the default 0 to 1 clamps and zero climates. Temperate and
            // Tropical start low and clamp each axis between SquareDistFromCircumference and the
            // target, so they cannot pass the target. Polar starts high and clamps between the
            // target and 1 minus that constant, for example 0.2 to 0.8536.
            switch (region)
            {
                case Region.Temperate:
                {
                    targetClimate = new Vector2(0.7f, 0.6f);
                    currentClimate = new Vector2(0.2f, 0.3f);
                    humidityClampRange = new Vector2(SquareDistFromCircumference, targetClimate.x);
                    temperatureClampRange = new Vector2(SquareDistFromCircumference, targetClimate.y);
                    break;
                }
                case Region.Tropical:
                {
                    targetClimate = new Vector2(0.85f, .8f);
                    currentClimate = new Vector2(0.2f, 0.3f);
                    humidityClampRange = new Vector2(SquareDistFromCircumference, targetClimate.x);
                    temperatureClampRange = new Vector2(SquareDistFromCircumference, targetClimate.y);
                    break;
                }
                case Region.Polar:
                {
                    targetClimate = new Vector2(.2f, .2f);
                    currentClimate = new Vector2(0.55f, 0.80f);
                    humidityClampRange = new Vector2(targetClimate.x, 1 - SquareDistFromCircumference);
                    temperatureClampRange = new Vector2(targetClimate.y, 1 - SquareDistFromCircumference);
                    break;
                }
            }
        }

        public OldClimateState GetProjectionState()
        {
            // Copies every serialized field. All are value types, so changes to the copy leave
            // this state untouched.
            return new OldClimateState()
            {
                currentClimate = this.currentClimate,
                targetClimate = this.targetClimate,
                outerCircleRadius = this.outerCircleRadius,
                middleCircleRadius = this.middleCircleRadius,
                innerCircleRadius = this.innerCircleRadius,
                hasOuterPaidOut = this.hasOuterPaidOut,
                hasMiddlePaidOut = this.hasMiddlePaidOut,
                isClimateRestored = this.isClimateRestored,
                humidityClampRange = this.humidityClampRange,
                temperatureClampRange = this.temperatureClampRange,
                weatherCycleTimer = this.weatherCycleTimer
            };
        }

        /// <summary>
        /// Changes humidity, then temperature, each clamped on its own axis.
        /// </summary>
        public void ChangeClimate(Vector2 amount)
        {
            ChangeHumidity(amount.x);
            ChangeTemperature(amount.y);
        }

        public void ChangeTemperature(float amount)
        {
            float temperature = currentClimate.y;
            temperature += amount;
            // For example, a Polar temperature of 0.8 changed by -0.7 gives 0.1, which is clamped
            // up to 0.2.
            temperature = Mathf.Clamp(temperature, temperatureClampRange.x, temperatureClampRange.y);

            currentClimate.y = temperature;
        }

        public void ChangeHumidity(float amount)
        {
            float humidity = currentClimate.x;
            humidity += amount;
            // For example, a Temperate humidity of 0.2 changed by 0.6 gives 0.8, which is clamped
            // to 0.7.
            humidity = Mathf.Clamp(humidity, humidityClampRange.x, humidityClampRange.y);

            currentClimate.x = humidity;
        }
        
        /**
         * Scale the human language range with our actual range depending on the screen
         */
        public Vector2 ConvertClimateChangeToDegrees(Vector2 input)
        {
            // Humidity scales by 100 and temperature by 80, so (0.1, 0.05) becomes (10, 4).
            return new Vector2(input.x * (100f), input.y * (80f));
        }

        public Command ReachOuter()
        {
            // The flag is not checked here. Each call executes another command granting 200
            // currency, and the returned command has already run.
            hasOuterPaidOut = true;

            Command command = new Command(new System.Collections.Generic.List<Delta>())
            {
                currencyDelta = 200
            };
            Utils.MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            return command;
        }
        
        public Command ReachMiddle()
        {
            // Same as ReachOuter: the flag is set without a check and 200 currency is granted on
            // every call.
            hasMiddlePaidOut = true;
            
            Command command = new Command(new System.Collections.Generic.List<Delta>())
            {
                currencyDelta = 200
            };
            Utils.MonoSingleton<GameController>.Instance.ExecuteCommand(command);
            return command;
        }

        public void ReachInner()
        {
            isClimateRestored = true;
        }

        public void IncrementWeatherCycleTimer(float amount)
        {
            weatherCycleTimer += amount;
            // Wraps to zero without carrying the excess, so 299.5 plus 1 gives 0. A value of
            // exactly 300 is kept until the next increment.
            if (weatherCycleTimer > _totalCycleTime)
            {
                weatherCycleTimer = 0;
            }
        }
    }
}
